namespace OAuthClient
{
	public partial class SampleClient
	{
		protected global::System.Web.UI.WebControls.CheckBoxList scopeList;

		protected global::System.Web.UI.WebControls.Button getAuthorizationButton;

		protected global::System.Web.UI.WebControls.Button btRefresh;

		protected global::System.Web.UI.WebControls.Label authorizationLabel;

		protected global::System.Web.UI.WebControls.Label lbToken;

		protected global::System.Web.UI.WebControls.Label lbRefreshToken;

		protected global::System.Web.UI.WebControls.Button getUsers;

		protected global::System.Web.UI.WebControls.Button getGroups;

		protected global::System.Web.UI.WebControls.Button getWRP;

		protected global::System.Web.UI.WebControls.Button getUserByID;

		protected global::System.Web.UI.WebControls.TextBox tbCustomerID;

		protected global::System.Web.UI.WebControls.Button updateUserByID;

		protected global::System.Web.UI.WebControls.TextBox tbCustomerIDtoUpdate;

		protected global::System.Web.UI.WebControls.Button deleteUserByID;

		protected global::System.Web.UI.WebControls.TextBox tbCustomerIDtoDel;

		protected global::System.Web.UI.WebControls.Button newUser;

		protected global::System.Web.UI.WebControls.Label lbResult;
	}
}
