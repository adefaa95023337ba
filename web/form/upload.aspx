<%@ Page Language="C#" AutoEventWireup="true" Inherits="Form_upload" %>
<html><body><form method="post" enctype="multipart/form-data" action="upload.aspx"><input type="file" name="File1" /><input type="submit" name="SubmitBt" value="Upload" /></form>
<div id="UploadResult" runat="server"></div><div id="Message" runat="server"></div></body></html>
