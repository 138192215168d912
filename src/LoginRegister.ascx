<%@ Control Language="C#" Inherits="Controls_LoginRegister" %>
<script type="text/javascript">
    function loginRegisterFacebook(target) {
        FB.login(function (response) {
            if (!response.authResponse)
                return;
            FB.api('/me', { fields: 'id,email,first_name,last_name' }, function (profile) {
                profile.accessToken = response.authResponse.accessToken;
                __doPostBack(target, JSON.stringify(profile));
            });
        }, { scope: 'email' });
    }
</script>
<asp:Panel ID="PanelLogin" runat="server">
    <asp:TextBox ID="TextBoxEmail" runat="server" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidatorEmail" runat="server" ControlToValidate="TextBoxEmail" Text="*" />
    <asp:TextBox ID="TextBoxPassword" runat="server" TextMode="Password" />
    <asp:RequiredFieldValidator ID="RequiredFieldValidatorPassword" runat="server" ControlToValidate="TextBoxPassword" Text="*" />
    <asp:ImageButton ID="LinkLogin" runat="server" ImageUrl="~/src/login.png" AlternateText="Log in" OnClick="LinkLogin_Click" />
    <asp:LinkButton ID="LinkRegister" runat="server" CausesValidation="false" OnClick="LinkRegister_Click">Register</asp:LinkButton>
    <a href="javascript:loginRegisterFacebook('<%= UniqueID %>')">Log in with Facebook</a>
    <asp:Literal ID="loginInfo" runat="server" />
</asp:Panel>
<asp:Panel ID="PanelRegister" runat="server" Visible="false">
    <asp:LinkButton ID="LinkRegisterCancel" runat="server" CausesValidation="false" OnClick="LinkRegisterCancel_Click">Back to log in</asp:LinkButton>
    <a href="javascript:loginRegisterFacebook('<%= UniqueID %>')">Register with Facebook</a>
</asp:Panel>
