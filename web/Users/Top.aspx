<%@ Page Language="C#" Inherits="Users_Top, Part003" %>
<html><head><meta charset="utf-8"/></head>
<body><b>读者中心</b> <a href="../Default.aspx" target="_parent">回首页</a> <a href="../Login.aspx?act=logout" target="_parent">退出</a></body></html>
