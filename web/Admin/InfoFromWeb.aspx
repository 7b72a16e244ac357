<%@ Page Language="C#" Inherits="Admin_InfoFromWeb, Part004" %>
<html><head><meta charset="utf-8"/>
<script>
// runs in bookinput's hidden frames: hands what the book-information sites answered on to the form
function found() {
  var r = [], a = document.getElementById("data").getElementsByTagName("a");
  for (var i = 0; i < a.length; i++) {
    var m = /(\d+)\s*$/.exec(a[i].getAttribute("href"));
    var img = a[i].getElementsByTagName("img")[0];
    if (m) r.push({ id: m[1], title: a[i].innerText, text: a[i].parentNode.innerText, pic: img ? img.src : "" });
  }
  return r;
}
// the titles found for the ISBN: a click reads that title's data
function showbookselect() {
  var r = found(), h = "", b = parent.document.getElementById("bookselect");
  for (var i = 0; i < r.length; i++) h += "<div><a href='#' onclick=\"getbookinfo(1," + r[i].id + ");this.parentNode.parentNode.style.display='none';return false;\">" + r[i].text + "</a></div>";
  b.innerHTML = (h || "没有找到相关数据！") + "<div><a href='#' onclick=\"this.parentNode.parentNode.style.display='none';return false;\">关闭</a></div>";
  b.style.display = "";
}
// the covers found for the ISBN: a click saves that cover for the title
function showbookselect3() {
  var r = found(), h = "", b = parent.document.getElementById("picselect");
  for (var i = 0; i < r.length; i++) h += "<img src='" + r[i].pic + "' height='120' title='" + r[i].title + "' onclick=\"document.getElementById('piciframe').src='InfoFromWeb.aspx?type=4&infoid=<%= infoid %>&picid=" + r[i].id + "';\"/> ";
  b.innerHTML = h || "没有找到相关图片！";
  b.style.display = "";
}
function setField(name, value) {
  var f = parent.document.forms["form0"];
  value = (value || "").replace(/^\s+|\s+$/g, "");
  if (f && f[name] && value != "") f[name].value = value;
}
function cells(id) {
  var t = document.getElementById(id), d = {};
  if (t) for (var i = 0; i < t.rows.length; i++) if (t.rows[i].cells.length > 1) d[t.rows[i].cells[0].innerText.replace(/\s/g, "")] = t.rows[i].cells[1].innerText;
  return d;
}
// the library's catalogue record
function readdata() {
  var d = cells("bookdata");
  setField("bookname", d["题名"]); setField("editor", d["责任者"]); setField("press", d["出版社"]);
  setField("pressdate", d["出版日期"]); setField("price", (d["价格"] || "").replace(/[^\d.]/g, "")); setField("pages", d["页数"]);
  setField("bookclass", d["分类号"]); setField("subject", d["主题词"]); setField("booksize", d["开本"]);
}
// the shop's book page
function readinfo() {
  var d = cells("bookcontent");
  setField("bookname", d["书名"]); setField("editor", d["作者"]); setField("press", d["出版社"]);
  setField("pressdate", d["出版日期"]); setField("price", (d["定价2"] || "").replace(/[^\d.]/g, "")); setField("pages", d["页数2"]);
  setField("revision", d["版次"]); setField("wordcount", d["字数"]); setField("booksize", d["开本"]);
  setField("packaging", d["包装"]); setField("bookcontent", d["简介"]);
}
</script>
</head>
<body>
<div id="data"><%= PgTxt %></div>
</body></html>
