/*
 * Plain model of a remote file with id, subject, size and date, built from a dynamic response
 * indexed by string keys.
 */
using System;

namespace Selberex.Models
{
    public class File
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public long Size { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// Each value is converted at runtime to its property type, so a value of an incompatible
        /// type throws here.
        /// </summary>
        public static File FromResponse(dynamic result)
        {
            return new File 
            {
                Subject = result["subject"],
                Size = result["size"],
                Date = result["date"],
                Id = result["id"]
            };
        }
    }
}
