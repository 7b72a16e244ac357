<%@ Page Language="C#" Inherits="jwManage_SchoolEnter, Part007" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<%= PgTxt %>
<script>top.location = '../Admin/Default.aspx';</script>
</body></html>
