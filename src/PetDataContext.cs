/*
 * Maps the Account and FacebookUser tables for LINQ to SQL and builds the data context on a
 * connection whose provider and connection string both come from the PetConnectionString entry in
 * the configuration file.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;

public class PetDataContext : DataContext
{
    public Table<Account> Accounts;
    public Table<FacebookUser> FacebookUsers;

    public PetDataContext()
        : base(OpenConnection(), new AttributeMappingSource())
    {
    }

    private static DbConnection OpenConnection()
    {
        // If no PetConnectionString entry exists, settings is null and the next line throws
        // NullReferenceException. The connection is returned unopened, and LINQ to SQL opens and
        // closes it around each query.
        ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["PetConnectionString"];
        DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
        connection.ConnectionString = settings.ConnectionString;
        return connection;
    }
}

[Table(Name = "Account")]
public class Account
{
    /// <summary>
    /// The database assigns id on insert, and LINQ to SQL reads it back into the object.
    /// </summary>
    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id;
    [Column] public string email;
    [Column] public string password;
    [Column] public string firstname;
    [Column] public string lastname;
    [Column] public string phone;
    [Column] public bool provider;
    [Column] public bool activated;
}

[Table(Name = "FacebookUser")]
public class FacebookUser
{
    [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int id;
    [Column] public string uid;
    [Column] public string email;
    [Column] public string firstname;
    [Column] public string lastname;
    [Column] public string token;
    [Column] public DateTime occurred;
    /// <summary>
    /// Holds the id of the Account row the Facebook user is tied to; the tests look rows up by it.
    /// </summary>
    [Column] public int accountid;
}
