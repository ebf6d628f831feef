/*
 * Resolves the database connection string in a fixed order. It tries the connection-strings entry
 * named ConnectionString, then the app setting of that name, then a value given to
 * SetConnectionString, and finally a built-in default string.
 */
using System.Configuration;

namespace SelbeVel
{
    #region DefaultConfigurationProvider Class
	public class DefaultConfigurationProvider : IConfigurationProvider,
           Deklarit.Configuration.IConfigurationProvider
	{

        private string m_ConnectionString;

        /// <summary>
        /// The stored value is consulted only when neither configuration entry exists, so it never
        /// overrides configuration.
        /// </summary>
        public void SetConnectionString(string sConnStr)
        {
            this.m_ConnectionString = sConnStr;
        }


        public string ConnectionString
		{
			get
			{
				string value = null;
			

				if(ConfigurationManager.ConnectionStrings["ConnectionString"] != null ) 
				{
					value = ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString;
				} 
				else 
				{
					if(ConfigurationManager.AppSettings["ConnectionString"] != null) 
					{
						value = ConfigurationManager.AppSettings["ConnectionString"];
                    }
				}
                if ( value == null ) 
				{	// Otherwise
                    // A null or empty stored value counts as unset, so calling SetConnectionString
                    // with an empty string still yields the built-in default.
                    if (this.m_ConnectionString == null || this.m_ConnectionString.Length == 0)
                    {
                        value = @"Data Source=dbserver.example\SQLEXPRESS;Initial Catalog=TalratixLibrarySystem;Persist Security Info=True;User ID=sa;Password=<password>";
                    }
                    else
                    {
                        value = this.m_ConnectionString  ;
                    }
                }
				return value;
			}
	
		}
	}
	#endregion

}
