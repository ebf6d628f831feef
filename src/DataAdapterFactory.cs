/*
 * Keeps one static adapter factory and forwards transaction adapter requests to it.
 */
namespace SelbeVel
{
  public class DataAdapterFactory
  {
    private static IDataAdapterFactory daFactory;
    public static IDataAdapterFactory Provider
    {
      set { DataAdapterFactory.daFactory = value; }
      get { return DataAdapterFactory.daFactory; }
    }

    public static ITransactionsDataAdapter GetTransactionsDataAdapter()
    {
      // Provider must be assigned first, or daFactory is null and this throws
      // NullReferenceException.
      return daFactory.GetTransactionsDataAdapter();
    }
  }
}
