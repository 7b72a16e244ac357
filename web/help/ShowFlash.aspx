<%@ Page Language="C#" Inherits="help_ShowFlash, Part011" %>
<html><head><meta charset="utf-8"/><title>帮助演示</title></head>
<body>
<embed src="<%= swf %>" width="800" height="600"></embed>
</body></html>
