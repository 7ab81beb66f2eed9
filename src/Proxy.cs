/*
 * Exposes one shared Proxy through Instance, created on first access and reused on every later
 * access.
 */
namespace RenriTor.ExportRawDataTools
{
    public class Proxy : PMTracerRemoter.DataServiceProxy
    {
        
        static Proxy _instance;

        public static Proxy Instance
        {
            get
            {
                return _instance ?? (_instance = new Proxy());
            }
        }
    }
}
