// Stand-in for the registration survey service: it hands out the questionnaires it holds and keeps
// each participant's answers, checked against the questionnaire. Calls carry the service's API key.
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace LocalServices
{
    public class SurveyService : ILocalService
    {
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer();
        private readonly Dictionary<string, Dictionary<string, object>> surveys = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, Dictionary<string, object>> responses = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>The Authorization header value the service accepts.</summary>
        public string ApiKey { get; set; }

        /// <summary>The answers kept per participant, as sent.</summary>
        public Dictionary<string, Dictionary<string, object>> Responses
        {
            get { return responses; }
        }

        /// <summary>Puts up a questionnaire: {"questions":{"question":[{"questionId", "questionText", "questionTypeId", "answers":{"answer":[{"id", "answerText"}]}}]}}.</summary>
        public void AddSurvey(string surveyId, string json)
        {
            lock (surveys)
            {
                surveys[surveyId] = (Dictionary<string, object>)serializer.DeserializeObject(json);
            }
        }

        public void Map(LocalServer server)
        {
            server.Map("GET", null, "/v1/surveys/(?<id>[^/]+)", request => Answer(request, survey => new LocalResponse(200, serializer.Serialize(survey))));
            server.Map("POST", null, "/v1/surveys/(?<id>[^/]+)/responses", request => Answer(request, survey => Keep(survey, request.Body)));
        }

        private LocalResponse Answer(LocalRequest request, System.Func<Dictionary<string, object>, LocalResponse> handler)
        {
            lock (surveys)
            {
                Dictionary<string, object> survey;
                if (string.IsNullOrEmpty(ApiKey) || request.Headers["Authorization"] != ApiKey)
                {
                    return IdentityService.Refuse(401, "AUTH_FAIL_INVALID_APP", "The API key is wrong.");
                }
                return surveys.TryGetValue(request.Match.Groups["id"].Value, out survey) ? handler(survey) : IdentityService.Refuse(404, "NoResult", "No such survey.");
            }
        }

        private LocalResponse Keep(Dictionary<string, object> survey, string body)
        {
            var answers = (Dictionary<string, object>)serializer.DeserializeObject(body);
            var questions = ((object[])((Dictionary<string, object>)survey["questions"])["question"]).Cast<Dictionary<string, object>>()
                .ToDictionary(q => (string)q["questionId"], q => ((object[])((Dictionary<string, object>)q["answers"])["answer"]).Cast<Dictionary<string, object>>().Select(a => (string)a["id"]).ToList());
            var entries = answers.ContainsKey("entries") ? ((Dictionary<string, object>)answers["entries"])["entry"] as object[] : null;
            foreach (Dictionary<string, object> entry in (entries ?? new object[0]).Cast<Dictionary<string, object>>())
            {
                List<string> ids;
                if (!questions.TryGetValue(entry["questionId"] as string ?? "", out ids) || !ids.Contains(entry["answerId"] as string))
                {
                    return IdentityService.Refuse(400, "InvalidData", "An answer does not belong to the survey.");
                }
            }
            string participant = answers.ContainsKey("participantId") ? answers["participantId"] as string : null;
            if (string.IsNullOrEmpty(participant))
            {
                return IdentityService.Refuse(400, "InvalidData", "The participant is missing.");
            }
            responses[participant] = answers;
            return new LocalResponse(200, "");
        }
    }
}
