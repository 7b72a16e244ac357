<%@ Page Language="C#" Inherits="Users_Main, Part007" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<h3>数据中心管理</h3>
<%= PgTxt %>
</body></html>
