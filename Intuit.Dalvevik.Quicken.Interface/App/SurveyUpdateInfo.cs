/*
 * Each EntryInfo pairs a question id with a chosen answer id, nested as entries.entry. Serialize
 * returns the UTF-8 JSON text.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A participant's answers to a registration survey, one entry per chosen answer.
    /// </summary>
    [DataContract]
    public class SurveyUpdateInfo
    {
        [DataContract]
        public class EntryList
        {
            [DataMember(Name = "entry")]
            public EntryInfo[] Entry { get; set; }
        }

        [DataContract]
        public class EntryInfo
        {
            [DataMember(Name = "questionId")]
            public string QuestionID { get; set; }

            [DataMember(Name = "answerId")]
            public string AnswerID { get; set; }
        }

        /// <summary>
        /// None of these members sets EmitDefaultValue = false. Null ids and lists are written as
        /// null, and isCompleted is written even when false.
        /// </summary>
        [DataMember(Name = "participantId")]
        public string ParticipantId { get; set; }

        [DataMember(Name = "applicationId")]
        public string ApplicationID { get; set; }

        [DataMember(Name = "isCompleted")]
        public bool IsCompleted { get; set; }

        [DataMember(Name = "entries")]
        public EntryList Entries { get; set; }

        public string Serialize()
        {
            // The serializer writes UTF-8, and ToArray returns only the written bytes, so decoding
            // them as UTF-8 gives back exactly the JSON text.
            var stream = new MemoryStream();
            new DataContractJsonSerializer(typeof(SurveyUpdateInfo)).WriteObject(stream, this);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
