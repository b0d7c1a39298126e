/*
 * Sends a list of local entities to the platform one at a time, using an IV3EntityTransformer to
 * get keys, validate and pick the route. An entity with no web ID is posted. One with a web ID is
 * skipped while DisablePUT is set and sent as an update otherwise, and transformers that also
 * implement IEntitySender do the sending themselves. Each outcome becomes a log element that is
 * stored, added to LogElements and raised through LogElementAdded with a percentage. Links for new
 * entities are gathered and saved with the log in the finally block, so they persist after
 * cancellation or an exception too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pelbenor.Common.HelpLib;
using Pelbenor.Platform.Helpers;

namespace Pelbenor.Platform
{
    public class EntitySender
    {
        /// <summary>
        /// Accumulates across calls and is not cleared by this class.
        /// </summary>
        public List<PlatformAPILogElement> LogElements { get; private set; } = new List<PlatformAPILogElement>();

        public EntitySender()
        {
            // Updates are off by default, so entities that already have a web ID are only logged
            // as existing.
            this.DisablePUT = true;
        }

        public Boolean DisablePUT { get; set; }

        /// <summary>
        /// Entities go out in list order, one awaited request at a time; numberSeriesID is applied
        /// only to new entities whose transformer supports number series.
        /// </summary>
        public async Task SendToPlatform(PlatformSession session, IList entityList, IV3EntityTransformer transformer, CancellationToken cancelToken, int numberSeriesID = 0)
        {
            PlatformAPILogRepository logRepo = new PlatformAPILogRepository();
            List<PlatformEntityLink> createdLinks = new List<PlatformEntityLink>();
            try
            {
                if (session == null)
                {
                    // Null arguments throw ArgumentException whose message is the parameter name;
                    // the finally block still runs.
                    throw new ArgumentException(nameof(session));
                }
                if (transformer == null)
                {
                    throw new ArgumentException(nameof(transformer));
                }
                // A null or empty list sends and logs nothing.
                if (entityList == null || entityList.Count == 0)
                {
                    return;
                }

                IV3NumberSeriesEntityTransformer numberseriesTansformer = transformer as IV3NumberSeriesEntityTransformer;
                IEntitySender sendHandler = transformer as IEntitySender;

                int entityIndex = 0;
                int totalCount = entityList.Count;
                foreach (object entity in entityList)
                {
                    entityIndex += 1;
                    // Percentage of entities reached so far, e.g. the 3rd of 4 gives 75; it is
                    // truncated to int when reported.
                    decimal progress = ((decimal)entityIndex / (decimal)totalCount) * 100;
                    bool isPut = false;

                    // Checked before each entity; returning here still runs the finally block, so
                    // links for entities already created are kept.
                    if (cancelToken.IsCancellationRequested)
                    {
                        this.OnLogElementAdded(new PlatformAPILogElement() { LogTime = DateTime.Now, Message = "Avbrutt av bruker.." }, transformer, 100);
                        return;
                    }

                    String errorMessage = null;
                    
                    int createdID = 0;
                    bool isLocalKeyNumeric;

                    object localKey = transformer.GetV3Key(entity, out isLocalKeyNumeric);

                    // A blank key aborts the whole batch, not just this entity.
                    if (String.IsNullOrWhiteSpace(localKey.SafeToString()))
                    {
                        throw new Exception($"Failed to obtain valid local key for {transformer.EntityDisplayName}");
                    }

                    // webID is the link to an existing platform record; 0 means none.
                    var validationResult = transformer.IsValidForSend(entity, out int webID);

                    if (!validationResult.Any(r => r.Type == ValidationResultType.Error))
                    {
                        //Verify if we already have link. We will make post or put request depending on that..
                        isPut = webID != 0;

                        if (isPut && this.DisablePUT)
                        {
                            // When isLocalKeyNumeric is true, localKey must be a boxed Int32 for
                            // these casts to succeed.
                            this.OnLogElementAdded(logRepo.Add(transformer.EntityDisplayName, isPut ? "Put" : "Post", "Eksisterer allerede på web klient", false, isLocalKeyNumeric ? (Int32)localKey : 0, isLocalKeyNumeric ? null : localKey.SafeToString(), webID), transformer, (int)progress);

                            continue;
                        }
                        else if (!isPut && numberseriesTansformer != null)
                        {
                            numberseriesTansformer.SetNumberseriesID(entity, numberSeriesID);
                        }
                        

                        APIResponse result = null;

                        // A transformer that sends entities itself receives no web ID, so it
                        // chooses the route and method.
                        if (sendHandler != null)
                        {
                            result = await sendHandler.SendEntity(session, entity);
                        }
                        else
                        {
                            result = await this.SendEntity(session, entity, transformer.APIRoute, webID);
                        }

                        if (result.IsSuccess)
                        {
                            if (!isPut)
                            {
                                // The new platform ID is read from the ID field of the raw
                                // response; without it the entity exists remotely but cannot be
                                // linked locally.
                                createdID = result.ResponseRaw.GetSingleValue("ID").ToInt(0);

                                if (createdID == 0)
                                {
                                    errorMessage = "Oppdatert i Alridor, men feil ved lokal kobling (cache) av " + transformer.EntityName + " mellom Alridor og V3. Fant ikke opprettet ID i respons";
                                }
                                else
                                {
                                    // Numeric keys are stored as ints and other keys as text; the
                                    // links are written only in the finally block.
                                    createdLinks.Add(new PlatformEntityLink(transformer.EntityName, isLocalKeyNumeric ? localKey.ToInt(0) : 0, isLocalKeyNumeric ? null : localKey.SafeToString(), createdID));
                                }
                            }
                        }
                        else
                        {
                            errorMessage = result.ErrorMessage;
                        }
                    }
                    else
                    {
                        // Only Error-level validation results block sending, and their messages
                        // become the log text.
                        errorMessage = String.Join(". ", validationResult.Where(r => r.Type == ValidationResultType.Error).Select(r => r.Message));
                    }

                    // One log entry per entity, showing the created ID when there is one and the
                    // existing web ID otherwise, with the full validation results attached.
                    this.OnLogElementAdded(
                        logRepo.Add(
                            transformer.EntityDisplayName, 
                            isPut ? "Put" : "Post",
                            !String.IsNullOrEmpty(errorMessage) ? errorMessage : (isPut ? "Oppdatert" : "Sendt"), 
                            !String.IsNullOrEmpty(errorMessage),
                            isLocalKeyNumeric ? (Int32)localKey : 0,
                            isLocalKeyNumeric ? null : localKey.SafeToString(), (createdID == 0 ? webID : createdID)),
                        transformer,
                        (int)progress,
                        validationResult
                        );
                    errorMessage = null;
                }
            }
            catch (Exception err)
            {
                PELBENORHelper.LogException(new StackFrame(), err);
                // Rethrows after logging, so the caller sees the original exception.
                throw;
            }
            finally
            {
                // Runs after success, cancellation and failure alike.
                logRepo?.Save();
                PlatformEntityLinkHelper.AddLinks(createdLinks);
            }
        }

        async Task<APIResponse> SendEntity(PlatformSession session, Object entity, String route, int webID)
        {

            // Example: webID 42 gives a Put to the route with 42 appended after EnsureLastSlash;
            // webID 0 posts to the route unchanged.
            String method = webID == 0 ? "Post" : "Put";
            String routeToUse = webID == 0 ? route : route.EnsureLastSlash() + webID;

            return await session.Send(entity, routeToUse, method);

        }

        void OnLogElementAdded(PlatformAPILogElement element, IV3EntityTransformer transformer, int progress, List<TransformValidationResult> validationResult = null)
        {
            // Attaches the validation results before the element reaches listeners.
            element.CurrentValidationResults = validationResult;
            LogElements.Add(element);
            // Handlers run synchronously, before the next entity is processed.
            LogElementAdded?.Invoke(this, new LogElementsChangedEventArgs(element, transformer, progress));
        }

        public event EventHandler<LogElementsChangedEventArgs> LogElementAdded;
    }

    /// <summary>
    /// Event data for a new log element: the element, the transformer that produced it and progress
    /// from 0 to 100.
    /// </summary>
    public class LogElementsChangedEventArgs: EventArgs
    {
        public IV3EntityTransformer Transformer { get; set; }
        public PlatformAPILogElement NewElement { get; set; }
        public int Progress { get; set; }

        public LogElementsChangedEventArgs(PlatformAPILogElement element, IV3EntityTransformer transformer, int progress)
        {
            this.NewElement = element;
            this.Transformer = transformer;
            this.Progress = progress;
        }
    }
}
