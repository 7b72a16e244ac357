<%@ Page Language="C#" Inherits="Users_Main, Part003" %>
<html><head><meta charset="utf-8"/></head>
<body><p>欢迎使用读者中心。请从左边的菜单选择。</p></body></html>
