<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_FileManage" %>
<html><body><div id="f" runat="server"></div></body></html>
