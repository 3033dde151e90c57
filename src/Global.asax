<%@ Application Codebehind="Global.asax.cs" Inherits="EasyTrackerWebServices.Global" Language="C#" %>
