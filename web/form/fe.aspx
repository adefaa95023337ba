<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_fe" %>
<html><head><script type="text/javascript"><%=sClientJs%></script></head><body></body></html>
