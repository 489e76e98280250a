/*
 * The delete condition is a list of objects, each holding one employee number.
 */
namespace API.Models
{
    using System.Collections.Generic;

    public class UserInfoDelCond
    {
        public List<EmployeeNoListItem>? EmployeeNoList { get; set; }
    }

    public class EmployeeNoListItem
    {
        public string? EmployeeNo { get; set; }
    }

}
