<%@ Page Language="C#" %>
<%@ Register TagPrefix="pet" TagName="LoginRegister" Src="~/src/LoginRegister.ascx" %>
<script runat="server">
    protected void LoginRegister1_LoggedOn(object sender, EventArgs e)
    {
        if (LoginRegister1.RefreshWhenLoggedIn)
            Response.Redirect(Request.RawUrl);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Pet</title><script src="stubs/fb.js"></script></head>
<body>
    <form runat="server">
        <asp:ScriptManager runat="server" />
        <pet:LoginRegister ID="LoginRegister1" runat="server" OnLoggedOn="LoginRegister1_LoggedOn" />
        <p>Logged in: <%: User.Identity.Name %></p>
    </form>
</body>
</html>
