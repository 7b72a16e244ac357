<%@ Page Language="C#" Inherits="Users_eSourceUp, Part003" %>
<html><head><meta charset="utf-8"/><title>上传电子资源</title></head>
<body>
<div class="upath">您的位置： <a href="Main.aspx">首页</a> &gt;&gt; <a href="eSourceUp.aspx">上传电子资源</a></div>
<%= PgTxt %>
<form method="post" enctype="multipart/form-data" action="?act=save&id=<%= Convert.ToInt32(Request["id"]) %>">
<table>
<tr><td>标题:</td><td><input type="text" name="title" style="width:300px;"/></td></tr>
<tr><td>分类编号:</td><td><input type="text" name="sClass" style="width:100px;"/></td></tr>
<tr><td>简介:</td><td><textarea name="content" style="width:300px;height:100px;"></textarea></td></tr>
<tr><td>封面图片:</td><td><input type="file" name="file0"/> (jpg, gif, png)</td></tr>
<tr><td>附件:</td><td><input type="file" name="file1"/><br/><input type="file" name="file2"/><br/><input type="file" name="file3"/></td></tr>
<tr><td></td><td><input type="submit" value="保存"/></td></tr>
</table>
</form>
</body></html>
