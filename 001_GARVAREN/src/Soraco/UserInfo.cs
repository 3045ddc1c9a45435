/*
 * Plain mutable struct for the trial contact details. ToString joins them as "First Last, email,
 * web", and null fields become empty text.
 */
using System.Net.Mail;

namespace GARVAREN.Soraco
{
    internal struct UserInfo
    {
        public string FirstName;
        public string LastName;
        public string Email;
        public string Web;

        public UserInfo(string firstName, string lastName, string email, string web)
        {
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            Web = web;
        }

        public override string ToString()
        {
            return FirstName + " " + LastName + ", " + Email + ", " + Web;
        }
    }
}
