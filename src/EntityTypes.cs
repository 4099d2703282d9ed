/*
 * Numbers every entity kind the indexer handles. SearchDataIndexer writes the integer value, not
 * the name, into each document's entity_type field and its encrypted search key, so indexes
 * already built depend on these numbers staying fixed.
 */
namespace QBSearchIndexer
{
    public enum EntityTypes
    {
        /// <summary>
        /// CUSTOMER through OTHER_NAMES (1 to 4) are the only kinds that SearchDataIndexer splits
        /// into name parts before indexing.
        /// </summary>
        CUSTOMER = 1,
        VENDOR = 2,
        EMPLOYEE = 3,
        OTHER_NAMES = 4,
        ACCOUNT = 5,
        FIXED_ASSET_ITEM = 6, 
        ITEM_ASSEMBLIES = 7, 
        ITEM_GROUP = 8, 
        ITEM_SALES_TAX_GROUP = 9,
        ITEM_INVENTORY = 10, 
        ITEM_LIST = 11, 
        ITEM_PAYMENT = 12, 
        ITEM_SALES_TAX = 13,
        ITEM_SUBTOTAL = 14, 
        PAYROLL_ITEM = 15, 
        PRICE_LEVEL = 16, 
        TIME_ACTIVITY = 17,
        TODO_LIST = 18, 
        SITE = 19, 
        ITEM_SITE = 20,
        INVOICE = 21, 
        ESTIMATE = 22, 
        CHECK = 23, 
        DEPOSIT = 24, 
        SALES_ORDER = 25,
        SALES_RECEIPT = 26, 
        PURCHASE_ORDER = 27, 
        PAYMENT = 28, 
        BILL = 29, 
        BILL_CCARD = 30,
        BILL_CREDITS = 31, 
        BILL_PAYMENTS = 32, 
        SALES_TAX_PAYMENTS = 33, 
        ITEM_RECEIPTS = 34,
        CREDIT_CARDCHARGE = 35, 
        CCARD_CREDITS = 36, 
        CCARD_REFUND = 37, 
        CREDIT_MEMO = 38, 
        JOURNAL_ENTRY = 39,
        BUILD_ASSEMBLY = 40, 
        INVENTORY_ADJUSTMENT = 41, 
        STATEMENT_CHARGE = 42, 
        TRANSFERS = 43, 
        INVENTORY_TRANSFER = 44,
        PAYCHECK = 45, 
        PAYROLL_LIABILITY_CHECK = 46, 
        LIABILITY_ADJUSTMENT = 47, 
        YTD_ADJUSTMENT = 48,
        ATTACHED_DOC = 49, 
        MENU_ITEM = 50,
        TRANSACTIONS = 51,
        ITEMS = 52,
        LEADS = 53,
        OTHERS = 54,
        SUPERCHECK = 100,
        SUSPENSEPAYCHECK = 101,
        /// <summary>
        /// SearchDataIndexer checks for NONE on its previous record to add a record to the current
        /// run instead of flushing it.
        /// </summary>
        NONE = 102
    }
}
