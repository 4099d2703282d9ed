/*
 * Maps an AdaptorTypes value to a new adaptor: SearchData gives a SearchDataAdaptor, SecurityData
 * gives a SecurityDataAdaptor, and any other value returns null.
 */
namespace QBSearchIndexer
{
    class DataAdaptorFactory
    {
        static public IDataAdaptor GetAdaptorType(AdaptorTypes type)
        {
            IDataAdaptor instance = null;
            switch (type)
            {
                case AdaptorTypes.SearchData:
                    instance = new SearchDataAdaptor();
                    break;
                case AdaptorTypes.SecurityData:
                    instance = new SecurityDataAdaptor();
                    break;
            }
            return instance;
           
        }
    }
}
