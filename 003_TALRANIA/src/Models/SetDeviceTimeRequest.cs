/*
 * Request body holding a single DateTime value.
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace TALRANIA.Models
{
    public class SetDeviceTimeRequest
    {
        public DateTime DateTime { get; set; }
    }
}
