<%@ Page Language="C#" Inherits="WebSite.IllustrationPage" EnableEventValidation="false" %>
<%@ Assembly Name="WebSite" %>
<html>
<head><title>Annuity illustration</title></head>
<body>
<form id="FormMain" runat="server">
<h2>Annuity illustration</h2>
<table>
<tr><td>Product</td><td><asp:DropDownList id="Product" runat="server"/></td></tr>
<tr><td>State</td><td><asp:DropDownList id="State" runat="server"/></td></tr>
<tr><td>Client</td><td><asp:TextBox id="ClientName" runat="server" Text="Pat Sample"/></td></tr>
<tr><td>Age</td><td><asp:DropDownList id="Age" runat="server"/></td></tr>
<tr><td>Sex</td><td><asp:DropDownList id="Sex" runat="server"/></td></tr>
<tr><td>Premium</td><td><asp:TextBox id="Premium" runat="server" Text="100000"/></td></tr>
<tr><td>Mode</td><td><asp:DropDownList id="Mode" runat="server"/></td></tr>
<tr><td>E-mail to</td><td><asp:TextBox id="EMailTo" runat="server"/></td></tr>
</table>
<asp:Button id="Run" runat="server" Text="Illustrate" OnClick="Run_Click"/>
<asp:Label id="ErrorMessage" runat="server" ForeColor="Red" Visible="false"/>
<asp:Panel id="Result" runat="server" Visible="false">
<asp:Literal id="Values" runat="server"/>
<p><asp:HyperLink id="GraphLink" runat="server" Text="Graph (JPEG)"/> <asp:HyperLink id="PrintLink" runat="server" Text="Illustration (PDF)"/> <asp:HyperLink id="ApplicationLink" runat="server" Text="Application (PDF)"/></p>
</asp:Panel>
</form>
</body>
</html>
