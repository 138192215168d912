/*
 * Signs a visitor in through one of two paths and can switch between the login and registration
 * panels. In the first path, Page_Load reads Facebook profile data that arrives as JSON in the
 * postback's __EVENTARGUMENT. It then links to or creates an Account and its FacebookUser row,
 * signs in and redirects. In the second path, LinkLogin_Click checks an email and password through
 * PetService and then signs in. Both paths store the account id in the "petlog" session key and
 * issue a forms authentication cookie that lasts one year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Security.Cryptography;

public partial class Controls_LoginRegister : System.Web.UI.UserControl
{
    public event EventHandler LoggedOn;

    public bool RefreshWhenLoggedIn
    {
        get
        {
            // The ViewState entry is unset until a setter runs, so a null read means the default
            // of true.
            bool? res = (bool?)ViewState["RefreshWhenLoggedIn"];
            if (res == null)
                return true;
            return res.Value;
        }
        set
        {
            ViewState["RefreshWhenLoggedIn"] = value;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Makes the login image button do a full postback instead of an asynchronous one.
        ScriptManager.GetCurrent(this.Page).RegisterPostBackControl(LinkLogin);
        
        // Using the control's UniqueID as the validation group keeps the validators of each
        // instance apart when a page holds more than one.
        TextBoxEmail.ValidationGroup = RequiredFieldValidatorEmail.ValidationGroup =
            TextBoxPassword.ValidationGroup = RequiredFieldValidatorPassword.ValidationGroup =
            LinkLogin.ValidationGroup = this.UniqueID;

        // Only postbacks whose argument holds all three JSON keys are taken as Facebook login
        // data, so other postbacks on the page skip this block.
        if (Request.Params["__EVENTARGUMENT"] != null &&
            Request.Params["__EVENTARGUMENT"].Contains("\"id\":") &&
            Request.Params["__EVENTARGUMENT"].Contains("\"email\":") &&
            Request.Params["__EVENTARGUMENT"].Contains("\"accessToken\":"))
        {
            string data = Request.Params["__EVENTARGUMENT"]; //Recuperates the Data through the Facebook login method
            try
            {
                //Deserializing the json format of Facebook into the Dictionary
                Dictionary<string, string> FBData = new Dictionary<string, string>();
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                FBData = serializer.Deserialize<Dictionary<string, string>>(data);
                
                // The dictionary indexer throws when a key is absent, so a payload without email,
                // id, first_name, last_name or accessToken ends in the empty catch below.
                if (FBData["email"] != null)
                {
                    using (PetDataContext db = new PetDataContext())
                    {
                        Account user = db.Accounts.FirstOrDefault(u => u.email == FBData["email"]);
                        // An existing account is signed in here only if it is not a provider and
                        // not the admin address. Any other existing account skips both branches
                        // and only reaches the redirect below.
                        if (user != null && !user.provider && isAdmin(FBData["email"]) != true)
                        {
                            FacebookUser fbUser = db.FacebookUsers.FirstOrDefault(u => u.accountid == user.id);
                            // The FacebookUser link row is created once per account, and that
                            // first link also marks the account activated.
                            if (fbUser == null)
                            {
                                fbUser = new FacebookUser();
                                fbUser.uid = FBData["id"];
                                fbUser.email = FBData["email"];
                                fbUser.firstname = FBData["first_name"];
                                fbUser.lastname = FBData["last_name"];
                                fbUser.token = FBData["accessToken"];
                                fbUser.occurred = DateTime.Now;
                                fbUser.accountid = user.id;
                                db.FacebookUsers.InsertOnSubmit(fbUser);
                                user.activated = true;

                                db.SubmitChanges();
                            }
                            if (user.phone == null || String.IsNullOrEmpty(user.phone.Trim()))
                            {
                                Session["openProfile"] = true;
                            }
                            // Each account gets a Membership user named by its id, with the id as
                            // its password, created only if it does not exist yet.
                            if (Membership.GetUser(user.id.ToString()) == null)
                            {
                                Membership.CreateUser(user.id.ToString(), user.id.ToString());
                            }
                            Session.Add("petlog", user.id);
                            // Removes any forms cookie already queued in this response. The cookie
                            // is then rebuilt with an expiry one year ahead so the login outlasts
                            // the browser session.
                            Response.Cookies.Remove(FormsAuthentication.FormsCookieName);
                            FormsAuthentication.SetAuthCookie(user.id.ToString(), true);
                            System.Web.HttpCookie authCookie = System.Web.Security.FormsAuthentication.GetAuthCookie(user.id.ToString(), true);
                            authCookie.Expires = DateTime.Now.AddYears(1);
                            Response.Cookies.Add(authCookie);
                            // Redirecting ends the response here, so the code after this branch is
                            // not reached for an existing account.
                            Response.Redirect(Request.RawUrl);
                        }
                        else if (user == null)
                        {
                            FacebookUser fbUser = new FacebookUser();
                            fbUser.uid = FBData["id"];
                            fbUser.email = FBData["email"];
                            fbUser.firstname = FBData["first_name"];
                            fbUser.lastname = FBData["last_name"];
                            fbUser.token = FBData["accessToken"];
                            fbUser.occurred = DateTime.Now;

                            // The new account gets a random 8-character password. Its phone is a
                            // single space, which trims to empty, so the check below sets
                            // openProfile for it.
                            user = new Account();
                            user.email = fbUser.email;
                            user.password = CreateRandomPassword(8);
                            user.firstname = fbUser.firstname;
                            user.lastname = fbUser.lastname;
                            user.phone = " ";
                            user.provider = false;
                            user.activated = true;

                            db.Accounts.InsertOnSubmit(user);
                            db.SubmitChanges();
                            // user.id is read only after the account's SubmitChanges, so the link
                            // row uses the id stored for the new account.
                            fbUser.accountid = user.id;

                            db.FacebookUsers.InsertOnSubmit(fbUser);
                            db.SubmitChanges();

                            if (Membership.GetUser(user.id.ToString()) == null)
                            {
                                Membership.CreateUser(user.id.ToString(), user.id.ToString());
                            }
                            Session.Add("petlog", user.id);
                            if (Membership.GetUser(user.id.ToString()) == null)
                            {
                                Membership.CreateUser(user.id.ToString(), user.id.ToString());
                            }
                            Response.Cookies.Remove(FormsAuthentication.FormsCookieName);
                            FormsAuthentication.SetAuthCookie(user.id.ToString(), true);
                            System.Web.HttpCookie authCookie = System.Web.Security.FormsAuthentication.GetAuthCookie(user.id.ToString(), true);
                            authCookie.Expires = DateTime.Now.AddYears(1);
                            Response.Cookies.Add(authCookie);
                        }

                        if (user.phone == null || String.IsNullOrEmpty(user.phone.Trim()))
                        {
                            Session["openProfile"] = true;
                        }
                        // Reloading the same URL makes the page render again with the new auth
                        // cookie and session values in place.
                        Response.Redirect(Request.RawUrl);
                    }
                }
            }
            catch
            {
            }

        }
    }

    protected void LinkLogin_Click(object sender, EventArgs e)
    {
        PetService api = new PetService();

        // The service result decides the outcome: a non-null errormsg is shown in loginInfo and
        // nothing else happens.
        LoginCreateResult r = api.Login(TextBoxEmail.Text.Trim(), TextBoxPassword.Text);
        if(r.errormsg!=null)
        {
            loginInfo.Text = r.errormsg;
        }
        else
        {
            using (PetDataContext db = new PetDataContext())
            {
                // The email is trimmed but the password is compared exactly as typed. The cookie
                // and session then use r.id from the service, not user.id.
                Account user = db.Accounts.FirstOrDefault(u => u.email == TextBoxEmail.Text.Trim() && u.password == TextBoxPassword.Text);
                if (user != null && !user.provider && isAdmin(TextBoxEmail.Text.Trim())!=true)
                {
                    Session.Add("petlog", r.id);
                    Response.Cookies.Remove(FormsAuthentication.FormsCookieName);
                    FormsAuthentication.SetAuthCookie(r.id.ToString(), true);
                    System.Web.HttpCookie authCookie = System.Web.Security.FormsAuthentication.GetAuthCookie(r.id.ToString(), true);
                    authCookie.Expires = DateTime.Now.AddYears(1);
                    Response.Cookies.Add(authCookie);
                    // LoggedOn is raised only after a successful sign-in and only if a handler is
                    // attached.
                    if (LoggedOn != null)
                    {
                        LoggedOn(sender, e);
                    }
                }
            }
        }
       
    }
    protected bool isAdmin(string userEmail)
    {
        // An exact, case-sensitive comparison against one fixed address.
        if (userEmail == "admin@sample-host.example")
        {
            return true;
        }
        return false;
    }
    protected void LinkRegister_Click(object sender, EventArgs e)
    {
        // Registration and login share the control, so showing one panel hides the other.
        PanelRegister.Visible = true;
        PanelLogin.Visible = false;
    }

    protected void LinkRegisterCancel_Click(object sender, EventArgs e)
    {
        PanelRegister.Visible = false;
        PanelLogin.Visible = true;
    }

    public static string GetBasePath(Page page)
    {
        // Builds scheme, "://", host and application path without the port. A trailing slash is
        // added only when missing, so an application path of "/app" ends in "/app/" and a root of
        // "/" stays as it is.
        string res = page.Request.Url.Scheme + "://" + page.Request.Url.Host + page.Request.ApplicationPath;
        if (!res.EndsWith("/"))
            res = res + "/";
        return res;
    }

    private static string CreateRandomPassword(int passwordLength)// function you can use to generate pwd 
    {
        // The set holds 66 characters, with lowercase 'l' and uppercase 'I' left out.
        string allowedChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNOPQRSTUVWXYZ0123456789!@$?_-";//string which specify the characters to be used in the pwd
        char[] chars = new char[passwordLength];
        byte[] randomBytes = new byte[passwordLength];
        using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
        {
            // One cryptographic random byte is drawn per output character. A length of zero gives
            // an empty string.
            rng.GetBytes(randomBytes);
        }

        for (int i = 0; i < passwordLength; i++)
        {
            // Each byte is reduced modulo the 66 allowed characters. For example, byte 200 gives
            // 200 % 66 = 2, which selects 'c'.
            chars[i] = allowedChars[randomBytes[i] % allowedChars.Length];//specify the allowed chars and the max pwd length in the function arguments
        }

        return new string(chars);
    }
}
