/*
 * Callback type that receives a JSON object and an exception and returns nothing.
 */
namespace lanrinia
{
    using Newtonsoft.Json.Linq;
    using System;

    public delegate void GetMemberOnlieDone(JObject obj, Exception ex);
}
