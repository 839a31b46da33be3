using BMC.ARSystem;
using Valravia.PELNELIX.MVCExtensions;
using Valravia.PELNELIX.NRemedy;
using Valravia.PELNELIX.NRemedy.Linq;
using System.Linq;

namespace Valravia.PELNELIX.NRemedy.MVC
{
    /// <summary>
    /// Every helper resolves the session through ARLoginContextPool by the controller's
    /// UserIdentify, so two calls in one request reach the same pooled context only if the pool
    /// returns the same one for that identity.
    /// </summary>
    public static class BaseExtension
    {
        #region GetARProxy
        /// <summary>
        /// Get ARProxy by base
        /// </summary>
        /// <typeparam name="T">The form name</typeparam>
        /// <param name="base">Current controller</param>
        /// <returns>Return the ARProxy</returns>
        public static ARProxy<T> GetARProxy<T>(this Base @base) where T : ARBaseForm
        {
            // The proxy keeps the pooled login context, so every call made through it acts as the
            // signed-in user rather than as a shared account.
            ARLoginContext arLogin = ARLoginContextPool.Instance.GetLoginContext(@base.UserIdentify);
            return new ARProxy<T>(arLogin);
        }
        #endregion

        #region GetARLoginContext
        /// <summary>
        /// Get ARLoginContext by base
        /// </summary>
        /// <param name="base">Current controller</param>
        /// <returns>Return the ARLoginContext</returns>
        public static ARLoginContext GetARLoginContext(this Base @base)
        {
            return ARLoginContextPool.Instance.GetLoginContext(@base.UserIdentify);
        }
        #endregion

        #region GetARServer
        /// <summary>
        /// Get ARServer by base
        /// </summary>
        /// <param name="base">Current controller</param>
        /// <returns>Return the ARServer</returns>
        public static IARServer GetARServer(this Base @base)
        {
            ARLoginContext arLogin = ARLoginContextPool.Instance.GetLoginContext(@base.UserIdentify);
            return arLogin.ServerInstance;
        }
        #endregion

        #region GetBMCServer
        /// <summary>
        /// Get BMC.ARSystem.Server by base
        /// </summary>
        /// <param name="base">Current controller</param>
        /// <returns>Return the BMC.ARSystem.Server</returns>
        public static Server GetBMCServer(this Base @base)
        {
            ARLoginContext arLogin = ARLoginContextPool.Instance.GetLoginContext(@base.UserIdentify);
            // BMCServer exposes the raw BMC.ARSystem.Server behind the wrapper, for calls the
            // IARServer wrapper does not offer.
            return arLogin.ServerInstance.BMCServer;
        }
        #endregion

        #region GetARSet
        /// <summary>
        /// Get ARSet by base
        /// </summary>
        /// <typeparam name="T">The form name</typeparam>
        /// <param name="base">Current controller</param>
        /// <returns>Return an empty ARSet</returns>
        public static ARSet<T> GetARSet<T>(this Base @base) where T : ARBaseForm
        {
            // No login context is fetched here, so the returned set is unbound to any user
            // session; it only collects query expressions for GetResult, GetTranslateResult or
            // GetQualification to run later.
            return new ARSet<T>();
        }
        #endregion
        /// <summary>
        /// Get results through the expression tree and arlogincontext
        /// </summary>
        /// <typeparam name="T">The Form</typeparam>
        /// <param name="base">Intrans the instant of Base</param>
        /// <param name="entry">Intrans the compile result from linq to ar</param>
        /// <returns>Results</returns>
        public static object GetResult<T>(this Base @base, IQueryable entry) where T : ARBaseForm
        {
            // The expression is run under the login context looked up from @base.UserIdentify, so
            // each user's query runs on that user's own server session.
            ARLoginContext arLogin = ARLoginContextPool.Instance.GetLoginContext(@base.UserIdentify);
            return LinqHelper.GetResult<T>(entry, arLogin);
        }

        public static object GetTranslateResult(this Base @base, IQueryable entry)
        {
            ARLoginContext arLogin = ARLoginContextPool.Instance.GetLoginContext(@base.UserIdentify);
            return LinqHelper.GetTranslateResult(entry, arLogin);
        }

        /// <summary>
        /// Returns the qualification text built from the expression, for callers that need the
        /// filter itself rather than its results.
        /// </summary>
        public static string GetQualification(this Base @base, IQueryable entry)
        {
            ARLoginContext arLogin = ARLoginContextPool.Instance.GetLoginContext(@base.UserIdentify);
            return LinqHelper.GetQualification(entry, arLogin);
        }
    }
}
