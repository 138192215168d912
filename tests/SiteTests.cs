/*
 * Drives the running site over HTTP from end to end. Site recreates the SQLite database from
 * schema.sql once per test class and starts the FastCGI server and nginx. Browser fetches
 * Default.aspx and posts its form back. SiteTests writes accounts straight into the database
 * through Site.Sql, then checks the page text and the rows left behind. A login result is read
 * from the page as "Logged in: " followed by an id and "<", and an empty id there means nobody is
 * logged in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

// A fresh App_Data/Pet.db, then fastcgi-mono-server4 and nginx as the README starts them.
public class Site : IDisposable
{
    /// <summary>
    /// AppContext.BaseDirectory ends with a separator, so four levels up from the build output
    /// folder is the folder holding App_Data and nginx.conf.
    /// </summary>
    static readonly string Root = Path.GetFullPath(AppContext.BaseDirectory + "../../../..");
    Process fastcgi, nginx;

    public Site()
    {
        // File.Delete does nothing when the file is missing, so a first run works; the schema
        // script then creates the file anew.
        File.Delete(Root + "/App_Data/Pet.db");
        Sql(File.ReadAllText(Root + "/App_Data/schema.sql"));
        // Neither server is waited for; the Browser constructor keeps retrying until the page
        // answers.
        fastcgi = Process.Start(new ProcessStartInfo("fastcgi-mono-server4", "/applications=/:. /socket=tcp:127.0.0.1:9000") { WorkingDirectory = Root });
        nginx = Process.Start(new ProcessStartInfo("nginx", "-p . -c nginx.conf -g \"daemon off;\"") { WorkingDirectory = Root });
    }

    public static long Sql(string sql, params object[] values)
    {
        using (SqliteConnection connection = new SqliteConnection("Data Source=" + Root + "/App_Data/Pet.db;Pooling=False"))
        {
            connection.Open();
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return Convert.ToInt64(command.ExecuteScalar());
        }
    }

    public void Dispose()
    {
        // Kill(true) also ends each server's child processes.
        fastcgi.Kill(true);
        nginx.Kill(true);
    }
}

// A browser on Default.aspx: keeps its cookies and posts back the page's hidden fields.
public class Browser
{
    HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
    public string Page = "";
    public bool Redirected;

    public Browser()
    {
        // Up to 60 tries. It sleeps a second only after a connection error; a page that comes back
        // without __VIEWSTATE is fetched again at once. The assert shows the last page text if the
        // form never appears.
        for (int tries = 0; !Page.Contains("__VIEWSTATE"); tries++)
        {
            Assert.True(tries < 60, Page);
            try { Send(new HttpRequestMessage(HttpMethod.Get, "http://127.0.0.1:8080/Default.aspx")); }
            catch (HttpRequestException) { Thread.Sleep(1000); }
        }
    }

    public string Post(params string[] namesAndValues)
    {
        Dictionary<string, string> form = new Dictionary<string, string>();
        // Copies each hidden ASP.NET field (name starting with two underscores) whose attributes
        // appear in the name, id, value order the pattern expects.
        foreach (Match hidden in Regex.Matches(Page, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            form[hidden.Groups[1].Value] = hidden.Groups[2].Value;
        // Arguments alternate name and value, and later pairs overwrite hidden fields of the same
        // name, such as __EVENTTARGET.
        for (int i = 0; i < namesAndValues.Length; i += 2)
            form[namesAndValues[i]] = namesAndValues[i + 1];
        return Send(new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:8080/Default.aspx") { Content = new FormUrlEncodedContent(form) });
    }

    string Send(HttpRequestMessage request)
    {
        HttpMethod method = request.Method;
        HttpResponseMessage response = http.Send(request);
        // HttpClient follows redirects, and a POST answered with a redirect is repeated as a GET,
        // so a changed method means a redirect happened.
        Redirected = response.RequestMessage.Method != method;
        return Page = response.Content.ReadAsStringAsync().Result;
    }

    public string LogIn(string email, string password)
    {
        // The .x and .y fields are what an image button posts when clicked, and they tell ASP.NET
        // which button raised the postback.
        return Post("LoginRegister1$TextBoxEmail", email, "LoginRegister1$TextBoxPassword", password, "LoginRegister1$LinkLogin.x", "5", "LoginRegister1$LinkLogin.y", "5");
    }

    public string Facebook(string email)
    {
        // Posts back to the LoginRegister1 control with a JSON argument shaped like a Facebook
        // profile; the tests depend only on its email.
        return Post("__EVENTTARGET", "LoginRegister1", "__EVENTARGUMENT", "{\"id\":\"7\",\"email\":\"" + email + "\",\"first_name\":\"Rex\",\"last_name\":\"\",\"accessToken\":\"t\"}");
    }
}

public class SiteTests : IClassFixture<Site>
{
    static string email;

    /// <summary>
    /// Stores a fresh unique email in the shared field for the caller, then returns the new row's
    /// id from last_insert_rowid().
    /// </summary>
    static long NewAccount(bool provider, bool activated)
    {
        email = Guid.NewGuid() + "@pets.example";
        return Site.Sql("INSERT INTO Account (email, password, provider, activated) VALUES (@p0, 'secret1', @p1, @p2); SELECT last_insert_rowid();", email, provider, activated);
    }

    [Fact]
    public void RightEmailAndPasswordLogsIn()
    {
        long id = NewAccount(false, true);
        Assert.Contains("Logged in: " + id + "<", new Browser().LogIn(email, "secret1"));
    }

    [Fact]
    public void WrongPasswordAndNotActivatedAccountShowTheirMessages()
    {
        NewAccount(false, true);
        Assert.Contains("Wrong email or password.", new Browser().LogIn(email, "wrong"));
        NewAccount(false, false);
        Assert.Contains("This account is not activated.", new Browser().LogIn(email, "secret1"));
    }

    [Fact]
    public void ProviderAccountIsNotLoggedIn()
    {
        NewAccount(true, true);
        // A provider account gets no id on the page, whether it signs in by password or through
        // Facebook. The Facebook path must not add a second account with the same email.
        Assert.Contains("Logged in: <", new Browser().LogIn(email, "secret1"));
        Assert.Contains("Logged in: <", new Browser().Facebook(email));
        Assert.Equal(1, Site.Sql("SELECT COUNT(*) FROM Account WHERE email = @p0", email));
    }

    [Fact]
    public void RegisterPanelOpensAndCancelGoesBack()
    {
        Browser browser = new Browser();
        // Clicking a link posts its name as __EVENTTARGET, and the login and register panels
        // replace each other in the page.
        Assert.DoesNotContain("PanelLogin", browser.Post("__EVENTTARGET", "LoginRegister1$LinkRegister"));
        Assert.Contains("PanelRegister", browser.Page);
        Assert.DoesNotContain("PanelRegister", browser.Post("__EVENTTARGET", "LoginRegister1$LinkRegisterCancel"));
        Assert.Contains("PanelLogin", browser.Page);
    }

    [Fact]
    public void FacebookRegistersNewEmail()
    {
        Browser browser = new Browser();
        browser.Facebook(email = Guid.NewGuid() + "@pets.example");
        // If no activated account exists for that email, this returns 0, and the page check below
        // then fails.
        long id = Site.Sql("SELECT id FROM Account WHERE email = @p0 AND activated = 1", email);
        Assert.True(browser.Redirected);
        Assert.Contains("Logged in: " + id + "<", browser.Page);
        Assert.Equal(1, Site.Sql("SELECT COUNT(*) FROM FacebookUser WHERE accountid = @p0", id));
        // Users rows are keyed by the account id as text.
        Assert.Equal(1, Site.Sql("SELECT COUNT(*) FROM Users WHERE Username = @p0", id.ToString()));
    }

    [Fact]
    public void FacebookLinksAndActivatesExistingAccount()
    {
        long id = NewAccount(false, false);
        Browser browser = new Browser();
        Assert.Contains("Logged in: " + id + "<", browser.Facebook(email));
        Assert.True(browser.Redirected);
        Assert.Equal(1, Site.Sql("SELECT COUNT(*) FROM Account WHERE email = @p0", email));
        Assert.Equal(1, Site.Sql("SELECT activated FROM Account WHERE id = @p0", id));
        Assert.Equal(1, Site.Sql("SELECT COUNT(*) FROM FacebookUser WHERE accountid = @p0", id));
    }
}
