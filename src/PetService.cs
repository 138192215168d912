/*
 * Checks an email and password against the Account table and reports the outcome through a
 * LoginCreateResult.
 */
using System.Linq;

public class LoginCreateResult
{
    public int id;
    public string errormsg;
}

public class PetService
{
    public LoginCreateResult Login(string email, string password)
    {
        // On failure id stays 0 and errormsg holds the message; on success errormsg stays null.
        LoginCreateResult result = new LoginCreateResult();
        using (PetDataContext db = new PetDataContext())
        {
            Account account = db.Accounts.FirstOrDefault(a => a.email == email && a.password == password);
            if (account == null)
                result.errormsg = "Wrong email or password.";
            else if (!account.activated)
                result.errormsg = "This account is not activated.";
            else
                result.id = account.id;
        }
        return result;
    }
}
