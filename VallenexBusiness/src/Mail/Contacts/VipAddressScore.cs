namespace Vallenex.Business.Mail.Contacts
{
    /// <summary>
    /// This class is used to sort the vip addresses.
    /// The property Contact will give you the source Contact.
    /// The VipScore will give you the designation.
    /// Visible property indicates whether this address should be moved to the Vip Address Field.
    /// </summary>
    public class VipAddressScore
    {
        private Core.BasicContact _contact;

        /// <summary>
        /// No argument constructor.
        /// </summary>
        public VipAddressScore()
        {
            _contact = new Core.BasicContact();
            Visible = true;
        }

        /// <summary>
        /// This property holds the complete contact.
        /// </summary>
        public Core.BasicContact Contact
        {
            get
            {
                return _contact;
            }
            set
            {
                _contact = value;
            }
        }

        /// <summary>
        /// This property holds the VIP score which is used for sorting vip addresses.
        /// </summary>
        public int VipScore { get; set; }

        /// <summary>
        /// Visible property indicates whether this address should be moved to the Vip Address Field. 
        /// The vip addresses which doesnt have a "known" company are moved to the Vip Address Field. 
        /// A "known" company means if we could find the company logo for that company.
        /// This vip address will be moved later in the logic.
        /// </summary>
        public bool Visible { get; set; }
    }
}
