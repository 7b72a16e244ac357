<%@ Page Language="C#" Inherits="Admin_dianzigl, Part008" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<div class="upath">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> 电子资源管理</div>
<div><a href="eSourceList.aspx">电子资源审核</a></div>
<div><a href="eSourceUp.aspx">上传电子资源</a></div>
</body></html>
