/*
 * Sample bot: the keyword create posts a form asking for name, age and gender, and replies to that
 * form are printed to the console.
 */
using System;
using QuaneLin.Client.Interfaces;
using QuaneLin.Client.Attributes;

namespace QuaneLin.Client.Demo
{
    public class CollectingDataDemo
    {
        public static readonly String bot = "demobot@mail.example";
        public static readonly String password = "<PASSWORD>";
        public static readonly String[] fieldsToSave = {"name", "age", "gender"};

        #region listeners 

        /// <summary>
        /// Runs when a message's whole text is create; the chatlet is tagged persdet, so perform
        /// links its returned form id to that alias.
        /// </summary>
        [OnKeyword("create", false)]
        public void onCreate(TorvenorAPI api)
        {
            api.perform(api.context().currentRoom().post(new PrimaryChatlet().setQuestion("Please enter your details")
                       .setReplyScreen(api.objects().form()
                                  .addField(api.objects().input().label("Name").name("name"))
                                  .addField(api.objects().input().label("Age").name("age"))
                                  .addField(api.objects().select().label("Gender").name("gender")
                                            .addOption("Male")
                                            .addOption("Female"))).alias("persdet")));
                       
        }

        /// <summary>
        /// Runs for replies to any form linked to persdet; getField reads values that ContextImpl
        /// keyed by the field names set in onCreate.
        /// </summary>
        [OnAlias("persdet")]
        public void onData(TorvenorAPI api)
        {
            String name = api.context().currentReply().getField("name");
            String age = api.context().currentReply().getField("age");
            String gender = api.context().currentReply().getField("gender");
            Console.WriteLine("Received data");
            Console.WriteLine("\tName:" + name);
            Console.WriteLine("\tAge:" + age);
            Console.WriteLine("\tGender:" + gender);
        }
        #endregion

        public static void Main(String[] args)
        {
            // startReceivingEvents blocks until the stream ends, so Main returns only after that.
            TorvenorAPIImpl.fromFile("config.json")
                .setEmail(bot)
                .setPassword(password)
                .startReceivingEvents(new CollectingDataDemo());
        }
    }
}
