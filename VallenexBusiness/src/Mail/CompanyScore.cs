using System;

namespace Vallenex.Business.Mail
{
    /// <summary>
    /// Sender of the email along with it's score.
    /// Sender can be a person or a company.
    /// </summary>
    public class CompanyScore : IComparable
    {
        /// <summary>
        /// Constructor taking the person's email address, name and score.
        /// </summary>
        /// <param name="address">The email address</param>
        /// <param name="name">The visible name</param>
        /// <param name="score">Score based on the order of arrival of emails</param>
        public CompanyScore(string address, string name, int score = 1)
        {
            Address = address;
            Name = name;
            Score = score;
        }

        /// <summary>
        /// Gets or Sets the email address of this person (sender/receipient of the email).
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or Sets the name of the sender/receipient.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets the score of the VIP based on the order of arrival of email.
        /// </summary>
        public int Score { get; set; }

        /// <summary>
        /// Compares two CompanyScore objects.
        /// </summary>
        /// <param name="obj">The CompanyScore object to be compared with the current one.</param>
        /// <returns>Returns an int value representing the result of the comparison</returns>
        public int CompareTo(Object obj)
        {
            CompanyScore cs = obj as CompanyScore;

            if (cs == null)
            {
                // Any non-CompanyScore, including null, sorts after this instance.
                return -1;
            }

            if (this.Score == cs.Score)
            {
                return 0;
            }

            if (this.Score < cs.Score)
            {
                return -1;
            }

            return 1;
        }
    }
}
