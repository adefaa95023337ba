<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_CRating" %>
<%@ Register TagPrefix="uc" TagName="CTop" Src="ctop.ascx" %><%@ Register TagPrefix="uc" TagName="Bottom" Src="bottom.ascx" %>
<html><head><title>Rating</title></head><body><uc:CTop ID="Top" runat="server" /><div id="Result" runat="server"></div><uc:Bottom ID="Bottom1" runat="server" /></body></html>
