<%@ Application Codebehind="Global.asax.cs" Inherits="SaveImage.Global" Language="C#" %>
