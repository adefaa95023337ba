<%@ Control Language="C#" AutoEventWireup="true" Inherits="Form_Bottom" %><div class="Bottom"></div>
