using System.Collections.Generic;
using System.Linq;
using QuaneLin.Client.Interfaces;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
    /// <summary>
    /// API to create poll chatlet
    /// </summary>
    public class PollChatlet : Chatlet, Message
    {
        private string formid; // to store the formid for this chatlet
        private JObject chatlet; // container to store the complete chatlet content
        /// <summary>
        /// These point inside the chatlet object, so the setters change what raw() returns.
        /// </summary>
        private JObject content, details; // container to store the actual polling content
        /// <summary>
        /// Aliases are only collected here; registering them in storage is left to the caller.
        /// </summary>
        private List<string> registerForReply = new List<string>(); // to store a list of alias that will used for reply

        /// <summary>
        /// constructor to create the pollling chatlet
        /// </summary>
        public PollChatlet()
        {
            // Each instance parses its own copy of the template, so changes never reach other
            // polls.
            chatlet = JObject.Parse(getBasicTemplate()); // creates the basic chatlet
            // Must run after the template is parsed, since the setters write through these cached
            // sections.
            loadSections(); // loads the inner sections, which are accessed again and again
        }

        /// <summary>
        /// a helper function to create the basic chatlet
        /// </summary>
        /// <returns>the chatlet json string</returns>
        private string getBasicTemplate()
        {
            // The section names "content" and "detdesc" must stay here, since loadSections casts
            // them to objects.
            return "{    \"content\": {        \"text\": \"\",        \"html\": \"\"    },    \"xslt\": \"primary-2.7.2\",    \"summdesc\": {        \"fields\": [            {                \"operation\": \"Count\",                \"drilldown\": \"resp\",                \"hidden\": \"true\",                \"name\": \"yesno\",                \"display\": \"Count\",                \"fieldname\": \"resp\"            }        ]    },    \"detailsLinkVisibility\": \"all\",    \"detdesc\": {        \"label\": \"Replies\",        \"showcount\": \"true\",        \"fields\": [            {                \"display\": \"Response\",                \"key\": \"resp\"            }        ]    },    \"type\": \"primary\",    \"actionreplace\": \"replace\",    \"actions\": {        \"actitem\": [            {                \"yesno\": {}            }        ]    },    \"comments\": {        \"addcomment\": \"true\"    },    \"minCrv\": \"3\",    \"displayname\": \"Poll\"}";
        }

        /// <summary>
        /// the api to set the question of poll
        /// </summary>
        /// <param name="question">question string</param>
        /// <returns></returns>
        public PollChatlet setQuestion(string question)
        {
            // Replaces the empty text from the template; setters return this so calls can be
            // chained.
            content["text"] = question;
            return this;
        }

        /// <summary>
        /// the api to set the question of poll with html markups
        /// </summary>
        /// <param name="question">question string with html markups</param>
        /// <returns></returns>
        public PollChatlet setQuestionHtml(string question)
        {
            // Set apart from the plain text, so a poll can carry both forms of the question.
            content["html"] = question;
            return this;
        }

        /// <summary>
        /// the method to set the details label
        /// </summary>
        /// <param name="detailsLabel">the details label is that label which appears if the people who has replied is clicked. Usually "Replies" is the title.</param>
        /// <returns></returns>
        public PollChatlet setDetailsLabel(string detailsLabel)
        {
            // Overrides the template default of "Replies".
            this.details["label"] = detailsLabel;
            return this;
        }

        /// <summary>
        /// method to hide/show the details of a poll. If tyrue,show details. Initially, the details link visibility is true.
        /// </summary>
        /// <param name="show">true to show; false to hide</param>
        /// <returns></returns>
        public PollChatlet showDetails(bool show)
        {
            // Only "all" and "hidden" are written; the template starts with "all".
            if (show)
                chatlet["detailsLinkVisibility"] = "all";
            else
                chatlet["detailsLinkVisibility"] = "hidden";
            return this;
        }

        /// <summary>
        /// public api to create a Reply.
        /// </summary>
        /// <returns>returns a Reply object</returns>
        public Reply createReply()
        {
            // Uses the form id as it stands now, which is null until setFormId is called.
            return new ReplyImpl(this.formid);
        }

        /// <summary>
        /// method to register this chatlet for reply purpose. The method would return the callback that would be used to identify the chatlet when a "reply" is made to the form
        /// </summary>
        /// <returns>the keyword that would be used when a reply would be attempted for this chatlet. The reply message content would reflect this keyword</returns>
        public Chatlet alias(string alias)
        {
            // Duplicates are kept, and the order of calls is preserved.
            registerForReply.Add(alias);
            return this;
        }

        /// <summary>
        /// method to return the aliases they need to be registered for reply purpose.
        /// </summary>
        /// <returns>returns an array of aliases</returns>
        public string[] getAlias()
        {
            return this.registerForReply.ToArray();
        }

        /// <summary>
        /// returns the raw chatlet in JSON format.
        /// </summary>
        /// <returns>returns the raw chatlet in JSON format.</returns>
        public string raw()
        {
            // Returns indented JSON of the current state, including every setter change so far.
            return chatlet.ToString();
        }

        /// <summary>
        /// method to set the formid to this chatlet
        /// </summary>
        /// <param name="formid">the formid to which this chatlet belongs to</param>
        public void setFormId(string formid)
        {
            this.formid = formid;
        }

        /// <summary>
        /// returns the formid of which this chatlet belongs to
        /// </summary>
        /// <returns>the formid</returns>
        public string getFormId()
        {
            return this.formid;
        }

        /// <summary>
        /// a helper method to cache a common sections in this chatlet so that they are accessed easy.
        /// </summary>
        private void loadSections()
        {
            // Both casts throw if the template lacks these sections or they are not objects.
            this.content = (JObject)chatlet["content"];
            this.details = (JObject)chatlet["detdesc"];
        }
    }
}
