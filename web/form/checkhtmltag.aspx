<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_checkhtmltag" %>
<html><body><form id="form1" runat="server"></form></body></html>
