<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_card" %>
<%@ Register TagPrefix="uc" TagName="StatHead" Src="stathead.ascx" %>
<html><head><uc:StatHead ID="StatHead1" runat="server" /></head><body></body></html>
