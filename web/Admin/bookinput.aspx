<%@ Page Language="C#" Inherits="BookInput, Part004" %>
<html><head><meta charset="utf-8"/><title>图书编目</title>
<script>
var DefaultWZ = "<%= DefaultWZ %>", DefaultStore = <%= DefaultStore %>, DefaultCeng = <%= DefaultCeng %>;
function $(id) { return document.getElementById(id); }
function TrueDel() { return confirm("确定删除吗？"); }
// picture source of the title: 0 auto (from the web look-up), 1 an address, 2 a local file, 3 none
function selectpic(n, id) {
  var s = "";
  if (n == 1) s = "地址<input type='text' name='picfrominter' size='30'/>";
  if (n == 2) s = id > 0 ? "<iframe src='UpFile.aspx?type=bookpic&id=" + id + "' style='width:300px;height:40px;border:0;'></iframe>" : "请先保存图书信息";
  $("picspan").innerHTML = s;
}
// choose another cover among the titles the web look-up finds
function regetpic(id, barcode) {
  $("picselect").style.display = "";
  $("picselect").innerHTML = "正在查找……";
  $("piciframe").src = "InfoFromWeb.aspx?type=3&infoid=" + id + "&isbn=" + encodeURIComponent(barcode);
}
// look the ISBN up on the book-information sites: a=0 the list of titles, a=1 the data of title b
function getbookinfo(a, b) {
  var f = document.forms["form0"];
  $("bookiframe").src = "InfoFromWeb.aspx?type=" + a + "&id=" + b + "&isbn=" + encodeURIComponent(f.barcode.value);
}
function modi1(id) {
  var f = document.forms["form0"];
  if (f.barcode.value.replace(/\s/g, "") == "" || f.bookname.value.replace(/\s/g, "") == "") { alert("ISBN和书名不能为空！"); return; }
  if (isNaN(parseFloat(f.price.value))) { alert("单价必须是数字！"); return; }
  f.action = "?act=save&sid=" + id;
  f.submit();
}
// the copies: check codes and cabinets in InputCheck.aspx, which submits form1 when all is well
function copyList() {
  var n = parseInt($("zhs").value), s = "";
  for (var i = 1; i <= n; i++) s += "*" + $("id" + i).value + "|" + $("tCode" + i).value + "|" + $("Store" + i).value + "|" + $("Ceng" + i).value;
  return s;
}
function check(ctype) {
  var d = $("ckeckiframe").contentWindow.document;
  for (var i = 1; i <= parseInt($("zhs").value); i++) $("tCode" + i).style.color = "";
  d.getElementById("content").value = copyList();
  d.getElementById("ctype").value = ctype;
  d.forms["form0"].submit();
}
function modi2() { check(1); return false; }
function addline() {
  var n = parseInt($("zhs").value) + 1;
  var r = $("maintable").insertRow(-1);
  r.insertCell(-1).innerHTML = "<input type='hidden' name='id" + n + "' id='id" + n + "' value='0'/><input type='text' name='tCode" + n + "' id='tCode" + n + "' value='' class='tCode' onkeypress='doKey(event," + n + ")'/>";
  r.insertCell(-1).innerHTML = "<input type='hidden' name='Store" + n + "' id='Store" + n + "' value='" + DefaultStore + "'/><input type='hidden' name='Ceng" + n + "' id='Ceng" + n + "' value='" + DefaultCeng + "'/><span id='storeTxt" + n + "' class='storeTxt' onclick='selectStor(" + n + ");'>" + DefaultWZ + "</span>";
  r.insertCell(-1).innerHTML = "未借";
  r.insertCell(-1).innerHTML = "新增";
  r.insertCell(-1).innerHTML = "";
  $("zhs").value = n;
  $("tCode" + n).focus();
  return false;
}
// Enter in a code box (a scanner ends with Enter): check the codes, go on to the next line
function doKey(e, n) {
  if (e.keyCode != 13) return;
  if (e.preventDefault) e.preventDefault();
  check(100);
  if (n >= parseInt($("zhs").value)) addline(); else $("tCode" + (n + 1)).focus();
}
// the cabinet picker: n = the line, 0 = every line
var storLine = 0;
function selectStor(n) {
  storLine = n;
  var st = n > 0 ? $("Store" + n).value : DefaultStore, c = n > 0 ? $("Ceng" + n).value : DefaultCeng;
  $("storediv").style.display = "";
  $("storeiframe").src = "SelectStore.aspx?storeid=" + st + "&ceng=" + c;
}
function selectStorAll() { selectStor(0); }
function setStore(store, gui, ceng) {
  var n = parseInt($("zhs").value);
  for (var i = 1; i <= n; i++) {
    if (storLine > 0 && i != storLine) continue;
    $("Store" + i).value = store; $("Ceng" + i).value = ceng;
    $("storeTxt" + i).innerHTML = gui + "柜" + ceng + "层";
  }
  DefaultStore = store; DefaultCeng = ceng; DefaultWZ = gui + "柜" + ceng + "层";
  $("storediv").style.display = "none";
}
// barcodes (n=0) or labels (n=1) of the copies, laid out by MakeBarcode2.aspx
var txmwin;
function printTXM(n) {
  txmwin = window.open("MakeBarcode2.aspx?type3=1&printtype=" + (n == 0 ? 1 : 2), "printtxm", "width=800,height=600,scrollbars=yes");
}
function inputData() {
  var t = txmwin.document.getElementById("sframe").contentWindow.document.getElementById("maintable");
  var name = $("bookname") ? $("bookname").innerText : "";
  for (var i = 1; i <= parseInt($("zhs").value); i++) {
    if ($("tCode" + i).value == "") continue;
    var r = t.insertRow(-1);
    r.insertCell(-1).innerHTML = $("tCode" + i).value;
    r.insertCell(-1).innerHTML = name + " " + $("storeTxt" + i).innerHTML;
  }
}
</script>
</head>
<body>
<%= PgTxt %>
<div id="storediv" style="display:none;position:absolute;top:60px;left:200px;width:420px;height:340px;background:#fff;border:1px solid #666;">
<a href="#" onclick="document.getElementById('storediv').style.display='none';return false;">关闭</a>
<iframe id="storeiframe" src="about:blank" style="width:410px;height:310px;border:0;"></iframe></div>
</body></html>
