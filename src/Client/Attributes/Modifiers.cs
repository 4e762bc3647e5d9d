/*
 * Method attributes that mark a bot object's handlers; TorvenorAPIImpl finds OnMsg, OnKeyword and
 * OnAlias methods by reflection and calls them with a per-message API.
 */
using System;

namespace QuaneLin.Client.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public class OnMsg : System.Attribute {
        public OnMsg(){

        }
    }

    /// <summary>
    /// Value is compared with the aliases perform stored for the form id of a reply.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class OnAlias : System.Attribute {
        public string Value { get; set; }
        public OnAlias (string value) { 
            Value = value;
        }
    }

    /// <summary>
    /// Value must equal the whole message text to trigger the handler; each keyword keeps only one
    /// handler.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class OnKeyword : System.Attribute {
        public string Value { get; set; }
        public bool hasParams { get; set; }
        public OnKeyword(string value, bool hasParams = false){
            Value = value;
            this.hasParams = hasParams;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class OnReplyFiltered : System.Attribute {
        public String[] keys { get; set; }
        public String[] values { get; set; }
        public OnReplyFiltered() { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class OnEventInAliasedRoom  : System.Attribute {
        public String Value { get; set; }
        public OnEventInAliasedRoom(String value) {
            Value = value;
        }
    }

}
