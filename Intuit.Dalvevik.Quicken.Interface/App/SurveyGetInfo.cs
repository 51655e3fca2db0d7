/*
 * These contracts map the survey service's JSON, where each list is wrapped in an object. The
 * reply reads as
 * {"questions":{"question":[{"questionId":…,"answers":{"answer":[{"id":…,"answerText":…}]}}]}}. So
 * Questions.Question[i].Answers.Answer[j] reaches one answer.
 */
using System.Runtime.Serialization;

namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// A registration survey as the survey service sends it: its questions, each with its answers.
    /// </summary>
    [DataContract]
    public class SurveyGetInfo
    {
        [DataContract]
        public class QuestionList
        {
            /// <summary>
            /// No member is marked IsRequired. A missing key leaves its member null, or 0 for
            /// QuestionTypeID.
            /// </summary>
            [DataMember(Name = "question")]
            public QuestionInfo[] Question { get; set; }
        }

        [DataContract]
        public class QuestionInfo
        {
            [DataMember(Name = "questionId")]
            public string QuestionID { get; set; }

            [DataMember(Name = "questionText")]
            public string questionText { get; set; }

            [DataMember(Name = "questionTypeId")]
            public int QuestionTypeID { get; set; }

            /// <summary>
            /// The answer lists of different questions are separate objects. An answer id is read
            /// alongside the QuestionID of the question that holds it.
            /// </summary>
            [DataMember(Name = "answers")]
            public AnswerList Answers { get; set; }
        }

        [DataContract]
        public class AnswerList
        {
            [DataMember(Name = "answer")]
            public AnswerInfo[] Answer { get; set; }
        }

        [DataContract]
        public class AnswerInfo
        {
            [DataMember(Name = "id")]
            public string ID { get; set; }

            [DataMember(Name = "answerText")]
            public string AnswerText { get; set; }
        }

        [DataMember(Name = "questions")]
        public QuestionList Questions { get; set; }
    }
}
