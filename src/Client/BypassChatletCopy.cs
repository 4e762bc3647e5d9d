/*
 * Makes an editable copy of a chatlet by reparsing its raw JSON, so changes to the question text
 * or html and to the form id alter only the copy. raw() serializes the edited JSON for sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaneLin.Server.Interfaces;
using QuaneLin.Server;

using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Attributes;

namespace QuaneLin.Client {
    public class BypassChatletCopy : Chatlet, Message {
        String formid;
        JObject chatlet;
        /// <summary>
        /// Points at the "content" object inside chatlet, so edits through it show up in raw(); it
        /// is null when the source has no content, which makes setQuestion and setQuestionHtml
        /// throw.
        /// </summary>
        JObject content;
        List<String> registerForReply = new List<String>();

        public BypassChatletCopy(Chatlet original) {
            chatlet = JObject.Parse(original.raw());
            formid = (String)chatlet["formid"];
            // setQuestion and setQuestionHtml edit the "content" section of this copy's JSON.
            loadSections();
            // remove type attribute
            chatlet.Remove("type");
        }


        public Chatlet alias (String alias) {
            // perform registers each collected alias against the form id returned when this copy
            // is sent.
            registerForReply.Add(alias);
            return this;
        }

        public String[] getAlias (){
            return registerForReply.ToArray();
        }


        public BypassChatletCopy setQuestion (String question) {
            content["text"] = question;
            return this;
        }

        public BypassChatletCopy setQuestionHtml (String question) {
            content["html"] = question;
            return this;
        }


        public Reply createReply (){
            return new ReplyImpl(formid);
        }

        public String raw() {
            return chatlet.ToString();
        }


        public void setFormId(string formid) {
            chatlet["formid"] = formid;
            this.formid = formid;
        }

        public string getFormId()
        {
             return formid;
        }
        private void loadSections() {
            content = (JObject)chatlet["content"];
        }
    }


}
