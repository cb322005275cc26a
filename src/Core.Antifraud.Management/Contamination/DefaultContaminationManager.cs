/*
 * Spreads fraud reports across a contamination net. ContaminateAssociated pushes a red or yellow
 * level from one requisite onto each associated requisite that has no report yet.
 * TryContaminateThis pulls the highest level found among a requisite's associations onto that
 * requisite when it has no report. The net retriever supplies associations and levels, and the
 * report manager checks existence and creates reports. Neither method changes an existing report.
 */
#nullable enable

using System.Linq;
using System.Threading.Tasks;

namespace Core.Antifraud.Management.Contamination
{
    public class DefaultContaminationManager : IContaminationManager
    {
        private readonly IFraudReportManager _manager;
        private readonly IContaminationNetRetriever _netRetriever;

        public DefaultContaminationManager(IFraudReportManager manager, IContaminationNetRetriever netRetriever)
        {
            _manager = manager;
            _netRetriever = netRetriever;
        }

        /// <summary>
        /// The level is normalized first, so " RED\n" becomes "red" and proceeds. Green or any
        /// other level returns with nothing created, and a null level throws from the normalizing
        /// call.
        /// </summary>
        public async Task ContaminateAssociated(FraudReportRequisites requisites, string level)
        {
            level = level.LowerAndTrimUnwanted();
            if (level != "red" && level != "yellow")
            {
                return;
            }
            
            var associatedFraudReportRequisites = await _netRetriever.GetAssociated(requisites);
            // One batch existence query covers all associated requisites. Only pairs flagged false
            // are kept, each reduced to its own requisite.
            var unreportedRequisites = (await _manager.Exists(associatedFraudReportRequisites)).Where(x => !x.Item2).Select(x =>x.Item1);

            foreach (var unreported in unreportedRequisites)
            {
                // Each requisite is re-checked just before creation, because reports created
                // earlier in this loop are not reflected in the batch result. A requisite the net
                // lists twice is one such case.
                if (await _manager.Exists(unreported))
                {
                    continue;
                }

                // The new report takes the source level, and its description names the source
                // type, value and level.
                await _manager.Create(new CreateFraudReportRequest
                {
                    Type = unreported.EntityType,
                    Value = unreported.Value,
                    Description = $"Заражение от {requisites.EntityType} {requisites.Value} (уровень {level}).",
                    Level = level
                });
            }
        }

        public async Task TryContaminateThis(FraudReportRequisites requisites)
        {
            var highestAssociatedLevel = await _netRetriever.GetHighestAssociatedLevel(requisites);

            // A null or empty highest level ends the call without changes.
            if (string.IsNullOrEmpty(highestAssociatedLevel))
            {
                return;
            }

            var fraudReport = await _manager.Get(requisites);
            // Only a missing report is created. An existing report keeps its own level, whatever
            // the net's level is.
            if (fraudReport == null)
            {
                await _manager.Create(new CreateFraudReportRequest
                {
                    Type = requisites.EntityType,
                    Value = requisites.Value,
                    Description = "Заражение от сети заражения.",
                    Level = highestAssociatedLevel
                });
            }
        }
    }
}
