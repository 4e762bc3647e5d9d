using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.IO;

namespace QuaneLin.Client.Persistence
{
    /// <summary>
    /// A class to store the records from Torvenor.
    /// This assumes that it has the exclusive rights to it. No one else is using it.
    /// </summary>
    public class FileLayer : PersistenceLayer
    {
        /// <summary>
        /// Held in memory as the working copy; every update replaces it whole and then rewrites the
        /// file.
        /// </summary>
        private JObject _config; // variable denoting the configuration part of the record.
        private JObject _data; // variable denoting the data part of the record.
        private string filename; // path of the file storing the records

        /// <summary>
        /// Constructor to load the data
        /// </summary>
        /// <param name="filename">path of the file storing the records</param>
        public FileLayer(string filename)
        {
            // The path must be set before read() runs, because read() and save() both use it.
            this.filename = filename;
            // A missing, unreadable or malformed file is replaced by an empty record of two "{}"
            // lines that is written at once, so the file exists after construction.
            if (!read())
            {
                create();
                save();
            }
        }

        /// <summary>
        /// Returns the record configuration part
        /// </summary>
        /// <returns>Returns an object that represents the configuration</returns>
        public JObject config()
        {
            // Returns a deep copy, so callers can change the result freely; changes are kept only
            // when passed to updateConfig.
            return new JObject(_config);
        }

        /// <summary>
        /// Returns the data part of the record
        /// </summary>
        /// <returns>Returns the data part</returns>
        public JObject data()
        {
            // Returns a deep copy, so changes to the result are kept only when passed to
            // updateData.
            return new JObject(_data);
        }

        /// <summary>
        /// Updates the configuration part of the record.
        /// This overrides the existing one
        /// </summary>
        /// <param name="newConfig">This configuration would override the existing one</param>
        public void updateConfig(JObject newConfig)
        {
            // Stores a copy, so later changes to the caller's object do not reach the stored
            // record.
            _config = new JObject(newConfig);
            save();
        }

        /// <summary>
        /// Updates the data part of the record.
        /// This overrides the existing data.
        /// </summary>
        /// <param name="data">Availability of this data is completely responsibility of the chatbot</param>
        public void updateData(JObject data)
        {
            // Stores a copy, so later changes to the caller's object do not reach the stored
            // record.
            _data = new JObject(data);
            save();
        }

        /// <summary>
        /// Saves the current state of the records in the file storage.
        /// </summary>
        private void save()
        {
            // FileMode.Create truncates any existing file, so the file always holds exactly the
            // current two lines after a save.
            using (var actualStream = new FileStream(filename,
                            FileMode.Create,
                            FileAccess.ReadWrite,
                            FileShare.ReadWrite))
            using (var sw = new StreamWriter(actualStream))
            {
                // Each part is written as one line with no indentation, because read() takes
                // exactly the first line as config and the second as data.
                try
                {
                    // doing JSON stringify to both the config and data part and storing it in a physical file
                    sw.WriteLine(_config.ToString(Newtonsoft.Json.Formatting.None));
                    sw.WriteLine(_data.ToString(Newtonsoft.Json.Formatting.None));
                    sw.Flush();
                }
                catch (Exception ex)
                {
                    // Wraps any write failure with a fixed message and keeps the original
                    // exception as the inner one.
                    throw new Exception("Could not save data", ex);
                }
                finally
                {
                    sw.Close();
                    actualStream.Close();
                    sw.Dispose();
                    actualStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Loads the records from the file storage
        /// </summary>
        /// <returns>Returns true if load was successful else false</returns>
        private bool read()
        {
            // A missing file reports failure, which makes the constructor create and save an empty
            // record.
            if (!File.Exists(filename))
                return false;
            using (var actualStream = new StreamReader(filename))
            {
                // The file layout is one config JSON object on the first line and one data JSON
                // object on the second; any extra lines are ignored.
                try
                {
                    // reading the first two lines
                    _config = JObject.Parse(actualStream.ReadLine());
                    _data = JObject.Parse(actualStream.ReadLine());
                    actualStream.Close();
                    actualStream.Dispose();
                    return true;
                }
                catch (Exception ex)
                {
                    // A parse failure, or a file with fewer than two lines, reports failure, so
                    // the constructor resets the file to empty objects.
                    return false;
                }
            }
        }

        /// <summary>
        /// A helper function to create a file record from scratch.
        /// </summary>
        private void create()
        {
            // creates an empty JSON objects
            _config = new JObject();
            // Both parts start as empty objects rather than null, because config(), data() and
            // save() copy or serialize them directly.
            _data = new JObject();
        }
    }
}
