<%@ Page Language="C#" AutoEventWireup="true" Inherits="test_showdata" %>
