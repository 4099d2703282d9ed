using System;


namespace QBSearchIndexer
{
    /// <summary>
    /// Holds one indexed entity. The parameterless constructor marks "no entity" with id -1 and
    /// NONE, while DummyData uses id 0, a zero amount and the current time.
    /// </summary>
    public class DocumentData : ICloneable
    { 
        /// <summary>
        /// Entity Type - Customer/Invoice/Sales Receipt etc.
        /// </summary>
        public EntityTypes entity_type;

        /// <summary>
        /// Entity ID - unique ID of the customer or transaction
        /// </summary>
        public int entity_id;

        /// <summary>
        /// transaction date associated with the transaction
        /// </summary>
        public DateTime transaction_date;

        /// <summary>
        /// Amount associated with the transaction
        /// </summary>
        public decimal amount_amt;

        /// <summary>
        /// Search data associated with the document
        /// </summary>
        public string search_data = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentData(EntityTypes entity_type, int entity_id, DateTime transaction_date, decimal amount_amt , string search_data)
        {
            this.entity_type = entity_type;
            this.entity_id = entity_id;
            this.transaction_date = transaction_date;
            this.amount_amt = amount_amt;
            this.search_data = search_data;
        }

        public DocumentData()
        {
            this.entity_type = EntityTypes.NONE;
            this.entity_id = -1;
        }

        public void DummyData()
        {
            this.entity_id = 0;
            this.entity_type = EntityTypes.NONE;
            this.transaction_date = DateTime.Now;
            this.amount_amt = 0;
            this.search_data = string.Empty;
        }

        public object Clone()
        {
            // A memberwise copy is enough, because the int, DateTime, decimal and string fields
            // need no deeper copy.
            return this.MemberwiseClone();
        }
    } 
}
