<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_maintainXML" %>
<html><body><form id="myxml" method="post" runat="server"><input type="hidden" id="fid" runat="server" /><textarea id="xml" runat="server"></textarea><input type="submit" /></form></body></html>
