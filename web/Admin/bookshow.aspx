<%@ Page Language="C#" Inherits="bookshow, Part004" %>
<html><head><meta charset="utf-8"/><title>馆藏管理</title>
<script>
function TrueDel() { return confirm("确定删除吗？"); }
function openedit(barcode, infoid) { location = "bookinput.aspx?barcode=" + encodeURIComponent(barcode) + "&id=" + infoid + "&stype=1"; }
// "指定书柜": pick the cabinet and layer to list
function setshugui(c) { if (c.checked) selectStor(c); else document.getElementById("sgtxt").innerHTML = ""; }
function selectStor(a) {
  document.getElementById("storediv").style.display = "";
  document.getElementById("storeiframe").src = "SelectStore.aspx?storeid=" + document.getElementById("store").value + "&ceng=" + document.getElementById("ceng").value;
  return false;
}
function setStore(store, gui, ceng) {
  document.getElementById("store").value = store; document.getElementById("ceng").value = ceng;
  document.getElementById("sgtxt").innerHTML = "&nbsp;&nbsp;[<a href='#' onclick='return selectStor(this);'>" + gui + "柜" + ceng + "层</a>]";
  document.getElementById("storediv").style.display = "none";
}
// barcodes (n=0) or labels (n=1) of the ticked copies, laid out by MakeBarcode2.aspx
var txmwin;
function printTXM(n) {
  txmwin = window.open("MakeBarcode2.aspx?type3=1&printtype=" + (n == 0 ? 1 : 2), "printtxm", "width=800,height=600,scrollbars=yes");
}
function inputData() {
  var t = txmwin.document.getElementById("sframe").contentWindow.document.getElementById("maintable");
  var cs = document.querySelectorAll("#maintable input[type=checkbox]");
  for (var i = 0; i < cs.length; i++) {
    if (!cs[i].checked) continue;
    var c = cs[i].parentNode.parentNode.cells, r = t.insertRow(-1);
    r.insertCell(-1).innerHTML = c[1].innerText;
    r.insertCell(-1).innerHTML = c[4].innerText + " " + c[2].innerText;
  }
}
// the list as a sheet to copy into a spreadsheet
function CellToTable(id) {
  var w = window.open("", "sheet");
  w.document.write("<table border='1'>" + document.getElementById(id).innerHTML + "</table>");
  w.document.close();
}
</script>
</head>
<body>
<%= PgTxt %>
<div id="storediv" style="display:none;position:absolute;top:60px;left:200px;width:420px;height:340px;background:#fff;border:1px solid #666;">
<a href="#" onclick="document.getElementById('storediv').style.display='none';return false;">关闭</a>
<iframe id="storeiframe" src="about:blank" style="width:410px;height:310px;border:0;"></iframe></div>
</body></html>
