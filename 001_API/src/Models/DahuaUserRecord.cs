/*
 * Groups an integer Found with a list of DahuaUserInfo entries.
 */
namespace API.Models;
public class DahuaUserRecord
    {
        public int Found {get;set;}
        public List<DahuaUserInfo> UserInfo {get;set;}
    }
