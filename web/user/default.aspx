<%@ Page Language="C#" AutoEventWireup="true" Inherits="User_Default" %>
<html><head><title>Sign in</title></head><body><form method="post" action="SubmitLogin.aspx">
<input name="UserName" /> <input name="PassWord" type="password" /> <input name="CheckCode" /> <img src="../form/checkcode.aspx" alt="" />
<input type="hidden" name="usecc" value="yes" /> <input type="submit" value="Sign in" /></form></body></html>
