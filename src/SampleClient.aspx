<%@ Page Language="C#" Inherits="OAuthClient.SampleClient" %>
<!DOCTYPE html>
<html>
<body>
<form id="form1" runat="server">
<asp:CheckBoxList ID="scopeList" runat="server">
	<asp:ListItem>RegisteredUsers</asp:ListItem>
	<asp:ListItem>Groups</asp:ListItem>
	<asp:ListItem>WeeklyRatePlans</asp:ListItem>
</asp:CheckBoxList>
<asp:Button ID="getAuthorizationButton" runat="server" Text="Authorize" OnClick="getAuthorizationButton_Click" />
<asp:Button ID="btRefresh" runat="server" Text="Refresh" OnClick="btRefresh_Click" />
<p><asp:Label ID="authorizationLabel" runat="server" /></p>
<p><asp:Label ID="lbToken" runat="server" /></p>
<p><asp:Label ID="lbRefreshToken" runat="server" /></p>
<p>
	<asp:Button ID="getUsers" runat="server" Text="Get users" OnClick="getUsers_Click" />
	<asp:Button ID="getGroups" runat="server" Text="Get groups" OnClick="getGroups_Click" />
	<asp:Button ID="getWRP" runat="server" Text="Get rate plans" OnClick="getWRP_Click" />
	<asp:Button ID="newUser" runat="server" Text="New user" OnClick="newUser_Click" />
</p>
<p><asp:TextBox ID="tbCustomerID" runat="server" /> <asp:Button ID="getUserByID" runat="server" Text="Get user" OnClick="getUserByID_Click" /></p>
<p><asp:TextBox ID="tbCustomerIDtoUpdate" runat="server" /> <asp:Button ID="updateUserByID" runat="server" Text="Update user" OnClick="updateUserByID_Click" /></p>
<p><asp:TextBox ID="tbCustomerIDtoDel" runat="server" /> <asp:Button ID="deleteUserByID" runat="server" Text="Delete user" OnClick="deleteUserByID_Click" /></p>
<p><asp:Label ID="lbResult" runat="server" /></p>
</form>
</body>
</html>
