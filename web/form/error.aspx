<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_error" %>
<%@ Register TagPrefix="uc" TagName="Bottom" Src="bottom.ascx" %>
<html><head runat="server"><title>Error</title></head><body><div id="MSG" runat="server"></div><uc:Bottom ID="Top1" runat="server" /></body></html>
