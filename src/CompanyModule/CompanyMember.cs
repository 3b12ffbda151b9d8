/*
 * Member record parsed from server data, with a link back to its company; sorting a list of
 * members orders it by score, highest first.
 */
using System;

namespace CompanyModule
{
    public class CompanyMember : IComparable<CompanyMember>
    {
        internal string _id;
        internal string _name;
        internal int _score;
        internal int _rank;
        internal int _experience;
        internal int _donatedAmount;
        internal int _companyChestWins;

        internal Company _company;
        
        /// <summary>
        /// The comparison is reversed: with scores 500 and 300, the 500 member sorts first, and
        /// null sorts before every member.
        /// </summary>
        public int CompareTo(CompanyMember item)
        {
            if (item == null)
            {
                return 1;
            }

            return item._score.CompareTo(_score);
        }
    }
}
