/*
 * Pulls ItemQuestion changes from the server into the local database. It sends the Id and
 * RowVersion of every local row to a compare endpoint, then applies the returned deletions,
 * updates and additions through one DbContext. All of these are written by a single
 * SaveChangesAsync at the end. Uploading does nothing, so data flows only from server to client.
 * MapToLocalEntity builds a new local row from a server DTO, and the update branch copies the same
 * fields onto an existing row.
 */
using Microsoft.EntityFrameworkCore;
using BrameLin.Shared.Features.Sync.Contracts;
using BrameLin.Shared.Features.Sync.Contracts.ItemQuestion.Requests;
using BrameLin.Shared.Features.Sync.Contracts.ItemQuestion.Responses;
using BrameLin.UI.Shared.Persistence;
using BrameLin.UI.Shared.Persistence.Entities;
using Base.UI.Clients.InternalApiHttpClient;

namespace BrameLin.UI.Shared.Features.Sync.Strategies;

/// <summary>
/// Sync strategy for ItemQuestion entities.
/// </summary>
public class ItemQuestionSyncStrategy : ISyncStrategy<ItemQuestion>
{
    private readonly IInternalApiHttpClient _httpClient;
    /// <summary>
    /// A factory rather than a shared context, so each download creates its own context and
    /// disposes it when the method ends.
    /// </summary>
    private readonly IDbContextFactory<AppDbContext> _dbContextFactory;

    public ItemQuestionSyncStrategy(IInternalApiHttpClient httpClient, IDbContextFactory<AppDbContext> dbContextFactory)
    {
        _httpClient = httpClient;
        _dbContextFactory = dbContextFactory;
    }

    public async Task DownloadChangesAsync(CancellationToken cancellationToken = default)
    {
        Console.WriteLine("Downloading ItemQuestion changes from server...");

        // The context spans the whole method, and every removal, edit and add stays tracked in it
        // until the final save.
        await using var dbContext = await _dbContextFactory.CreateDbContextAsync(cancellationToken);

        // Get all local questions
        var localQuestions = await dbContext.ItemQuestions.ToListAsync(cancellationToken);

        // Send all local question IDs and row versions to the compare endpoint
        var syncRequest = new SyncRequest
        {
            LocalItemQuestions = localQuestions.Select(q => new SyncRequest.LocalItemQuestionDto
            {
                Id = q.Id,
                RowVersion = q.RowVersion
            }).ToList()
        };

        // Call the server to compare and get what to download
        var syncResponse = await _httpClient.PostAsync<SyncResponse, SyncRequest>(
            "V1/Features/Sync/ItemQuestion/Sync", syncRequest, cancellationToken: cancellationToken);

        // A null response throws before any local change is tracked, so the local database is left
        // as it was.
        if (syncResponse == null)
        {
            throw new InvalidOperationException("Failed to download item questions from server");
        }

        // Ids must be unique here, because ToDictionary throws on a duplicate key. The dictionary
        // only picks the branch, and the row to change is fetched again from the same context.
        var localQuestionsDict = localQuestions.ToDictionary(q => q.Id);
        var updatedCount = 0;
        var addedCount = 0;
        var deletedCount = 0;

        // Process deleted ItemQuestions
        foreach (var deletedQuestionId in syncResponse.DeletedItemQuestionIds)
        {
            // Cancellation is checked once per item. Nothing is saved until the end, so cancelling
            // drops every pending change.
            cancellationToken.ThrowIfCancellationRequested();

            // An Id the server reports as deleted that is not held locally is skipped without
            // error.
            if (localQuestionsDict.ContainsKey(deletedQuestionId))
            {
                var questionToDelete = await dbContext.ItemQuestions
                    .FirstOrDefaultAsync(q => q.Id == deletedQuestionId, cancellationToken);
                    
                if (questionToDelete != null)
                {
                    dbContext.ItemQuestions.Remove(questionToDelete);
                    deletedCount++;
                    Console.WriteLine($"Deleted item question {deletedQuestionId} from local database");
                }
            }
        }

        // Process downloaded ItemQuestions
        foreach (var serverItemQuestion in syncResponse.ItemQuestions)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (localQuestionsDict.ContainsKey(serverItemQuestion.Id))
            {
                // Update existing question
                var localQuestion = await dbContext.ItemQuestions
                    .FirstOrDefaultAsync(q => q.Id == serverItemQuestion.Id, cancellationToken);
                    
                if (localQuestion != null)
                {
                    // Storing the server's RowVersion means the next compare request sends the
                    // server's version for this row.
                    localQuestion.RowVersion = serverItemQuestion.RowVersion;
                    localQuestion.SyncStatus = SyncStatus.Synced;
                    localQuestion.UserId = serverItemQuestion.UserId;
                    localQuestion.ItemId = serverItemQuestion.ItemId;
                    localQuestion.QuestionText = serverItemQuestion.QuestionText;
                    localQuestion.Created = serverItemQuestion.Created;
                    // The answer is rebuilt as a new object, or set to null when the server has
                    // none, which replaces any local answer.
                    localQuestion.Answer = serverItemQuestion.Answer != null
                        ? new ItemQuestion.QuestionAnswer
                        {
                            Answer = serverItemQuestion.Answer.Answer,
                            Created = serverItemQuestion.Answer.Created
                        }
                        : null;
                    updatedCount++;
                }
            }
            else
            {
                // Add new question
                var newItemQuestion = MapToLocalEntity(serverItemQuestion);
                await dbContext.ItemQuestions.AddAsync(newItemQuestion, cancellationToken);
                addedCount++;
            }
        }

        // The counts are logged before saving, so they are printed even if SaveChangesAsync then
        // fails.
        Console.WriteLine($"Download complete: {addedCount} added, {updatedCount} updated, {deletedCount} deleted");

        // Save changes to local database
        await dbContext.SaveChangesAsync(cancellationToken);
    }

    public Task UploadChangesAsync(CancellationToken cancellationToken = default)
    {
        // Bidirectional sync upload is not needed
        Console.WriteLine("ItemQuestion upload skipped - questions are managed through dedicated endpoints");
        // Returns an already completed task without touching the network or the database.
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Static and reads only the DTO, so it needs no instance state; a null Answer on the DTO maps
    /// to a null Answer locally.
    /// </summary>
    internal static ItemQuestion MapToLocalEntity(SyncResponse.ItemQuestionDto dto)
    {
        return new ItemQuestion
        {
            Id = dto.Id,
            RowVersion = dto.RowVersion,
            SyncStatus = SyncStatus.Synced,
            UserId = dto.UserId,
            ItemId = dto.ItemId,
            QuestionText = dto.QuestionText,
            Created = dto.Created,
            Answer = dto.Answer != null 
                ? new ItemQuestion.QuestionAnswer
                {
                    Answer = dto.Answer.Answer,
                    Created = dto.Answer.Created
                }
                : null
        };
    }
}
