<%@ Page Language="C#" AutoEventWireup="true" Inherits="setup_default" %>
<html><head><title>Setup</title></head><body><div id="SysInfo" runat="server"></div>
<form method="post" action="saveSetup.aspx"><input id="DBFilePath" name="DBFilePath" type="text" runat="server" /></form></body></html>
