<%@ Page Language="C#" Inherits="Admin_MakeBarcode3, Part008" %>
<html><head><meta charset="utf-8"/></head>
<body>
<input type="hidden" id="type" value="<%= type %>"/>
<%= PgTxt %>
<script><%= Doin %></script>
</body></html>
