<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebAppAdlibData._default" %>
<html>
<body>
<form id="form1" runat="server">
<p id="message" runat="server"></p>
<div id="searchBox" runat="server">
Title <input type="text" id="txtSearchTitle" runat="server" />
Object number <input type="text" id="txtSearchObjNum" runat="server" />
Object category <input type="text" id="txtSearchObjCat" runat="server" />
<input type="submit" id="btSearch" value="Search" runat="server" onserverclick="Search" />
<input type="button" id="btClear" value="Clear" runat="server" onserverclick="Clear" />
<input type="button" id="btCreateNew" value="Create new" runat="server" onserverclick="CreateNew" />
</div>
<div id="resultsBox" runat="server" visible="false">
<span id="totalRecords" runat="server"></span> records found
<input type="button" id="btPrevious" value="Previous" runat="server" onserverclick="Previous" />
Page <span id="currPage" runat="server"></span> of <span id="totalPages" runat="server"></span>
<input type="button" id="btNext" value="Next" runat="server" onserverclick="Next" />
<asp:Repeater id="rptResults" runat="server">
<ItemTemplate>
<p><a id="lnkRecord" runat="server" alt='<%# Eval("Priref") %>' onserverclick="Select"><%# Eval("ObjNum") %></a> <%# Eval("Title") %></p>
</ItemTemplate>
</asp:Repeater>
</div>
<div id="detailsBox" runat="server" visible="false">
<input type="hidden" id="hdPriref" runat="server" />
Title <input type="text" id="txtDetailTitle" runat="server" />
Object number <input type="text" id="txtDetailObjNum" runat="server" />
Object category <input type="text" id="txtDetailObjCat" runat="server" />
<input type="submit" id="btDeleteRecord" value="Delete" runat="server" onserverclick="DeleteRecord" />
<input type="button" id="btSaveRecord" value="Save" runat="server" onserverclick="SaveRecord" />
<input type="button" id="btCreateRecord" value="Create" runat="server" onserverclick="CreateRecord" />
</div>
</form>
</body>
</html>
