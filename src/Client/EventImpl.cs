/*
 * Parses one event JSON into the strings ChatEvent exposes: type, room id, sender, timestamp and
 * text.
 */
using System;
using Newtonsoft.Json.Linq;
using QuaneLin.Client.Interfaces;

namespace QuaneLin.Client
{
    public partial class EventImpl : ChatEvent
    {
        private String eventType;
        private String content;
        private String roomid;
        private String senderid;
        private String msg;
        // timestamp
        private String timestamp;

        /// <summary>
        /// Reads keys in order; a missing key throws at ToString, the error is printed, and that
        /// field and all later ones stay null.
        /// </summary>
        public EventImpl(String content) {
            try
            {
                JObject js = JObject.Parse(content);
                _data = js;
                this.eventType = (js["type"]).ToString();
                this.roomid = (js["roomId"]).ToString();

                // A senderObj wins over sender: its text is parsed again and its email is taken,
                // which works whether the value is an object or a string holding JSON.
                if ((js["senderObj"]) != null)
                {
                    this.senderid = (JObject.Parse((js["senderObj"]).ToString())["email"]).ToString();
                }
                else
                {
                    this.senderid = (js["sender"]).ToString();
                }
                this.timestamp = (js["timestamp"]).ToString();
                this.msg = (js["text"]).ToString();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public string getContent()
        {
            return content;
        }

        public string getRoomid()
        {
            return roomid;
        }

        public string getSenderid()
        {
            return senderid;
        }

        public String getTimestamp(){
            return timestamp;
        }


        public String getType()
        {
            return eventType;
        }
    }
}
