/*
 * Stand-in for Enterprise Library, written for this project from SelbeVel's calls: the
 * configuration source type and Policy Injection's Create.
 */
namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary> A source of configuration; SelbeVel only keeps one and hands it on. </summary>
    public interface IConfigurationSource
    {
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.PolicyInjection
{
    public static class PolicyInjection
    {
        /// <summary> Makes a TObject; no policy is configured here, so no call handler wraps it. </summary>
        public static TInterface Create<TObject, TInterface>() where TObject : TInterface, new()
        {
            return new TObject();
        }
    }
}
