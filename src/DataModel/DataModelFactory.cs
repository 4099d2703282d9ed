/*
 * Creates an empty name-data model for an entity type. CUSTOMER, VENDOR, EMPLOYEE and OTHER_NAMES
 * each map to their own INameData class. The caller must fill its SearchData before calling
 * PrepareNameForIndex. Any other type returns null.
 */
namespace QBSearchIndexer.DataModel
{
    class DataModelFactory
    {
       
        static public INameData GetNameDataType(EntityTypes type)
        {
            INameData instance = null;
            switch (type)
            {
                case EntityTypes.CUSTOMER:
                    instance = new CustomerData();
                    break;
                case EntityTypes.VENDOR:
                    instance = new VendorData();
                    break;
                case EntityTypes.EMPLOYEE:
                    instance = new EmployeeData();
                    break;
                case EntityTypes.OTHER_NAMES:
                    instance = new OtherNameData();
                    break;
            }
            return instance;

        }
    }
}
