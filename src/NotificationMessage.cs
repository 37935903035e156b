/*
 * Keeps a notification's raw Body text and parses it into a JObject the first time jsonObj is
 * read, caching the result. content returns that object's "content" member.
 */
using Newtonsoft.Json.Linq;
using System;

namespace lanrinia
{
    public class NotificationMessage
    {
        public String Body { get; set; }
        private JObject jobj = null;

        public JObject jsonObj
        {
            get
            {
                if (jobj == null)
                {
                    // A body that is empty or does not start with { yields {"content":{}}, so
                    // content is an empty object for such bodies.
                    if (String.IsNullOrEmpty(Body) || !Body.StartsWith("{"))
                    {
                        jobj = new JObject();
                        jobj["content"] = new JObject();
                    }
                    else
                    {
                        jobj = JObject.Parse(Body);
                    }
                }
                return jobj;
            }
            set
            {
                jobj = value;
            }
        }

        public JObject content
        {
            get
            {
                return (JObject)this.jsonObj["content"];
            }
        }
    }
}
