/*
 * Splits one customer row, held in SearchData by position, into five search strings. The positions
 * are given by the Fields enum. Each string concatenates the right-trimmed values of one group of
 * fields: names, full name, phones, emails, and all other fields.
 */
using System.Linq;

namespace QBSearchIndexer.DataModel
{
    public class CustomerData : INameData
    {
        public string[] SearchData { get; set; }

        /// <summary>
        /// Each member's numeric value is the index of that column in SearchData, so the order here
        /// must match the order in which the row's values are stored.
        /// </summary>
        enum Fields
        {
            IS_JOB = 0,
            NAME,
            JOB_NAME,
            CUSTOMER_TYPE,
            SALES_REP,
            ITEM_NAME,
            SALES_TAX_CODE,
            PRICE_LEVEL,
            PAYMENT_METHOD,
            JOB_TYPE,
            CREDIT_LIMIT,
            JOB_DESCRIPTION,
            FIRST_NAME,
            MIDDLE_INITIAL,
            LAST_NAME,
            ACCOUNT_NUM,
            TERMS,
            TELEPHONE_NUM1,
            TELEPHONE_NUM2,
            CELLULAR_NUM,
            FAX_NUM,
            CITY,
            STATE,
            POSTAL_CODE,
            COUNTRY,
            EMAIL,
            EMAIL_SPACE_SEPARATED,
            EMAILCC,
            EMAILCC_SPACE_SEPARATED,
            ADDRESS_LINE1,
            ADDRESS_LINE2,
            ADDRESS_LINE3,
            ADDRESS_LINE4,
            ADDRESS_LINE5,
            CONTACT1,
            CONTACT2,
            COMPANY_NAME,
            SHIPTO_ADDRESS_LINE1,
            SHIPTO_ADDRESS_LINE2,
            SHIPTO_ADDRESS_LINE3,
            SHIPTO_ADDRESS_LINE4,
            SHIPTO_ADDRESS_LINE5,
            IS_HIDDEN
        }

        /// <summary>
        /// These four groups choose the output bucket; a field in none of them falls into bucket 4.
        /// </summary>
        Fields[] NameFields = { Fields.NAME, Fields.JOB_NAME };
        Fields[] FullNameFields = { Fields.FIRST_NAME, Fields.MIDDLE_INITIAL, Fields.LAST_NAME };
        Fields[] PhoneFields = { Fields.TELEPHONE_NUM1, Fields.TELEPHONE_NUM2, Fields.CELLULAR_NUM, Fields.FAX_NUM };
        Fields[] EmailFields = { Fields.EMAIL, Fields.EMAIL_SPACE_SEPARATED, Fields.EMAILCC, Fields.EMAILCC_SPACE_SEPARATED };

        public string[] PrepareNameForIndex()
        {
            // Buckets: 0 NAME and JOB_NAME, 1 first, middle and last name, 2 phone and fax, 3
            // email and CC email, 4 everything else. Every bucket gets at least one field, so none
            // stays null.
            string[] searchDatas = new string[5];

            // Starts at NAME, so IS_JOB is never indexed, and stops before IS_HIDDEN. SearchData
            // needs at least 42 entries, and a null entry throws at TrimEnd.
            for (int i = (int)Fields.NAME; i < (int)Fields.IS_HIDDEN; i++)
            {
                Fields field = (Fields)i;
                                
                if (NameFields.Contains(field))
                {
                    // Values are joined with no separator: NAME "Acme  " and JOB_NAME "Roof" give
                    // "AcmeRoof".
                    searchDatas[0] += SearchData[i].TrimEnd();
                }
                else if (FullNameFields.Contains(field))
                {
                    searchDatas[1] += SearchData[i].TrimEnd();
                }
                else if (PhoneFields.Contains(field))
                {
                    searchDatas[2] += SearchData[i].TrimEnd();
                }
                else if (EmailFields.Contains(field))
                {
                    searchDatas[3] += SearchData[i].TrimEnd();
                }
                else
                {
                    // Fields such as CUSTOMER_TYPE, CREDIT_LIMIT, CITY and the ship-to address
                    // lines land here, in index order.
                    searchDatas[4] += SearchData[i].TrimEnd();
                }
            }

            return searchDatas;
        }
    }
}
