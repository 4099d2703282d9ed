/*
 * Splits one employee row, held in SearchData by position, into five search strings. The positions
 * are given by the Fields enum. Each string is the right-trimmed values of one field group joined
 * with no separator: name, full name, phones, emails, and everything else.
 */
using System.Linq;

namespace QBSearchIndexer.DataModel
{
    class EmployeeData : INameData
    {
        public string[] SearchData { get; set; }

        /// <summary>
        /// Each member's value is its index in SearchData; IS_HIDDEN is 29, so SearchData needs at
        /// least 29 entries.
        /// </summary>
        enum Fields
        {
            NAME = 0,
            FIRST_NAME,
            MIDDLE_INITIAL,
            LAST_NAME,
            JOB_DESCRIPTION,
            DEPARTMENT,
            JOB_TITLE,
            BIRTH_DATE,
            ACCOUNT_NUM,
            TELEPHONE_NUM1,
            TELEPHONE_NUM2,
            FAX_NUM,
            PAGER_NUM,
            PAGER_PIN,
            CELLULAR_NUM,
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
            COMPANY_NAME,
            IS_HIDDEN
        }

        /// <summary>
        /// Only NAME goes to bucket 0 for employees.
        /// </summary>
        Fields[] NameFields = { Fields.NAME };
        Fields[] FullNameFields = { Fields.FIRST_NAME, Fields.MIDDLE_INITIAL, Fields.LAST_NAME };
        Fields[] PhoneFields = { Fields.TELEPHONE_NUM1, Fields.TELEPHONE_NUM2, Fields.CELLULAR_NUM, Fields.FAX_NUM };
        Fields[] EmailFields = { Fields.EMAIL, Fields.EMAIL_SPACE_SEPARATED, Fields.EMAILCC, Fields.EMAILCC_SPACE_SEPARATED };

        public string[] PrepareNameForIndex()
        {
            // Buckets: 0 NAME, 1 first, middle and last name, 2 two phones, cell and fax, 3 email
            // and CC email, 4 the rest.
            string[] searchDatas = new string[5];

            // Reads indexes 0 to 28 and never IS_HIDDEN; a null entry throws at TrimEnd.
            for (int i = 0; i < (int)Fields.IS_HIDDEN; i++)
            {
                Fields field = (Fields)i;

                if (NameFields.Contains(field))
                {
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
                    // PAGER_NUM and PAGER_PIN are not in PhoneFields, so they land here together
                    // with job, department, birth date, address and company fields.
                    searchDatas[4] += SearchData[i].TrimEnd();
                }
            }

            return searchDatas;
        }
    }
}
