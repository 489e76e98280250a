/*
 * Plain data for one user entry with nineteen properties: ten strings, six ints, one unsigned
 * timeout and two int lists, Doors and TimeSections; DahuaUserRecord carries a list of these.
 */
namespace API.Models;
public class DahuaUserInfo
    {
        public string CardName {get;set;}
        public string CardNo {get;set;}
        public int CardStatus {get;set;}
        public int CardType {get;set;}
        public string CitizenIDNo {get;set;}
        public List<int> Doors {get;set;}
        public string DynamicCheckCode {get;set;}
        public string FirstEnter {get;set;}
        public string Handicap {get;set;}
        public string IsValid {get;set;}
        public string Password {get;set;}
        public int RecNo {get;set;}
        /// <summary>
        /// The only unsigned property here, so it cannot hold a negative value.
        /// </summary>
        public uint RepeatEnterRouteTimeout {get;set;}
        public List<int> TimeSections {get;set;}
        public int UseTime {get;set;}
        public int UserID {get;set;}
        public int UserType {get;set;}
        public string VTOPosition {get;set;}
        public string ValidDateEnd {get;set;}
    }
