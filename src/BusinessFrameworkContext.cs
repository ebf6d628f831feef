/*
 * Gives the framework's base context this program's configuration, enterprise library
 * configuration source, adapter factory and transactions, each taken from a shared static instance
 * or a new transaction object.
 */
namespace SelbeVel
{
  public class BusinessFrameworkContext: Deklarit.Configuration.BusinessFrameworkContextBase
  {
    public override Deklarit.Configuration.IDeklaritConfiguration DeklaritConfiguration
    {
      get
      {
        return Configuration.Instance;
      }
    }

    public override object EnterpriseLibraryConfigurationSource
    {
      get
      {
        return EnterpriseLibrary.Instance.ConfigurationContext;
      }
    }

    public override object DataAdapterFactory
    {
      get
      {
        // Returns whatever was last assigned to DataAdapterFactory.Provider, which is null until
        // some code sets it.
        return SelbeVel.DataAdapterFactory.Provider;
      }
    }

    public override Deklarit.Data.IDeklaritTransaction GetDeklaritTransaction()
    {
      return new DeklaritTransaction();
    }

    public override Deklarit.Data.IDeklaritTransaction GetDeklaritTransaction(System.Data.IsolationLevel isolationLevel)
    {
      return new DeklaritTransaction(isolationLevel);
    }


    /// <summary>
    /// One shared context, created when the type is first initialized.
    /// </summary>
    public static BusinessFrameworkContext Instance = new BusinessFrameworkContext();

  }
}
