/*
 * Builds query paths for the batch endpoints and passes them to the injected data retriever,
 * returning its RetrieveResult unchanged. The plain Get methods hand that result back to the
 * caller. The event-style methods wrap the same calls and hook the retriever's Retrying event to
 * RetryingGetBatches for the length of one call. They then raise at most one of Unauthorized,
 * NoBatchesAvailableForEntity or GetBatchesResultsAvailable. Every filtered lookup falls back to
 * fetching all batches when its filter is null, empty or whitespace, so a blank filter never
 * reaches the service as a query value.
 */
using System;
using MITEVEX.PaintScale.API;

namespace MITEVEX.PaintScale.WebAdapters;

public class BatchRetriever : IBatchRetriever
{
    /// <summary>
    /// Shared by every lookup; handlers from RetryingGetBatches are attached to its Retrying event
    /// only between SetupRetryEvent and RemoveRetryEvent.
    /// </summary>
    private readonly IDataRetriever _dataRetriever;

    public BatchRetriever(IDataRetriever dataRetriever)
    {
        _dataRetriever = dataRetriever;
    }

    [Obsolete]
    public event EventHandler<BatchDataAvailableEventArgs>? GetBatchesResultsAvailable;

    [Obsolete]
    public event Action? NoBatchesAvailableForEntity;

    [Obsolete]
    public event Action? RetryingGetBatches;

    [Obsolete]
    public event Action? Unauthorized;

    [Obsolete]
    public void GetAllBatchesEvent()
    {
        // Attached before the request so retries raised while GetAllBatches runs reach
        // RetryingGetBatches subscribers; RemoveRetryEvent at the end detaches them again.
        SetupRetryEvent();
        var result = GetAllBatches();
        if (result.WebResult == WebResult.Unauthorized)
        {
            Unauthorized?.Invoke();
        }
        else if (result.WebResult == WebResult.BadRequest || DataAvailableWithNoData(result))
        {
            // Reached for BadRequest, or for DataNotAvailable with a blank body. For all batches
            // this raises a separate no-batches event, whereas the filtered methods below report
            // the same case through GetBatchesResultsAvailable with null BatchData.
            NoBatchesAvailableForEntity?.Invoke();
        }
        else
        {
            // Any other WebResult, including DataNotAvailable with a non-blank body, passes
            // result.Data through as the batch data.
            GetBatchesResultsAvailable?.Invoke(this,
                new BatchDataAvailableEventArgs { BatchData = result.Data });
        }

        RemoveRetryEvent();
    }

    [Obsolete]
    public void GetBatchesForUserEvent(string user = "")
    {
        // A blank user delegates to the all-batches flow, which attaches and detaches the retry
        // hook itself, so returning here avoids attaching it twice.
        if (string.IsNullOrWhiteSpace(user))
        {
            GetAllBatchesEvent();
            return;
        }
        SetupRetryEvent();
        var result = GetBatchesForUser(user);
        if (result.WebResult == WebResult.Unauthorized)
        {
            Unauthorized?.Invoke();
        }
        else if (result.WebResult == WebResult.BadRequest || DataAvailableWithNoData(result))
        {
            // An empty outcome is still reported as results, with null BatchData and the requested
            // user, so subscribers can tell which filter found nothing.
            GetBatchesResultsAvailable?.Invoke(this,
                new BatchDataAvailableEventArgs { BatchData = null, BatchesForUser = user });
        }
        else
        {
            GetBatchesResultsAvailable?.Invoke(this,
                new BatchDataAvailableEventArgs { BatchData = result.Data, BatchesForUser = user });
        }

        RemoveRetryEvent();
    }

    [Obsolete]
    public void GetBatchesForOrderNumberEvent(string orderNumber = "")
    {
        if (string.IsNullOrWhiteSpace(orderNumber))
        {
            GetAllBatchesEvent();
            return;
        }
        SetupRetryEvent();
        RetrieveResult result = GetBatchesForOrderNumber(orderNumber);
        if (result.WebResult == WebResult.Unauthorized)
        {
            Unauthorized?.Invoke();
        }
        else if (result.WebResult == WebResult.BadRequest || DataAvailableWithNoData(result))
        {
            // Same empty-result rule as the user lookup, tagged with the order number instead.
            GetBatchesResultsAvailable?.Invoke(this,
                new BatchDataAvailableEventArgs { BatchData = null, BatchesForOrderNumber = orderNumber});
        }
        else
        {
            GetBatchesResultsAvailable?.Invoke(this,
                new BatchDataAvailableEventArgs { BatchData = result.Data, BatchesForOrderNumber = orderNumber});
        }

        RemoveRetryEvent();
    }

    [Obsolete]
    public void GetBatchesForCustomerInfoEvent(string customerInfo = "")
    {
        if (string.IsNullOrWhiteSpace(customerInfo))
        {
            GetAllBatchesEvent();
            return;
        }
        SetupRetryEvent();
        RetrieveResult result = GetBatchesForCustomerInfo(customerInfo);
        if (result.WebResult == WebResult.Unauthorized)
        {
            Unauthorized?.Invoke();
        }
        else if (result.WebResult == WebResult.BadRequest || DataAvailableWithNoData(result))
        {
            GetBatchesResultsAvailable?.Invoke(this, new BatchDataAvailableEventArgs { BatchData = null, BatchesForCustomerInfo = customerInfo });

        }
        else
        {
            GetBatchesResultsAvailable?.Invoke(this,
                new BatchDataAvailableEventArgs { BatchData = result.Data, BatchesForCustomerInfo = customerInfo});
        }

        RemoveRetryEvent();
    }

    public RetrieveResult GetBatchesForUser(string user = "")
    {
        if (string.IsNullOrWhiteSpace(user))
        {
            return GetAllBatches();
        }
        // The filter is appended to the query escaped; for example, user op1 gives
        // /api/scaleservices/getbatchesforuser?username=op1.
        string action = "/api/scaleservices/getbatchesforuser?username=" + Uri.EscapeDataString(user);
        return _dataRetriever.Retrieve(action);
    }

    public RetrieveResult GetBatchesForOrderNumber(string orderNumber = "")
    {
        if (string.IsNullOrWhiteSpace(orderNumber))
        {
            return GetAllBatches();
        }
        string action = "/api/scaleservices/getbatchesforordernumber?ordernumber=" +  Uri.EscapeDataString(orderNumber);
        return _dataRetriever.Retrieve(action);
    }

    public RetrieveResult GetBatchesForCustomerInfo(string customerInfo = "")
    {
        if (string.IsNullOrWhiteSpace(customerInfo))
        {
            return GetAllBatches();
        }
        string action = "/api/scaleservices/getbatchesforcustomerinfo?customerinfo=" + Uri.EscapeDataString(customerInfo);
        return _dataRetriever.Retrieve(action);
    }

    public RetrieveResult GetAllBatches()
    {
        return _dataRetriever.Retrieve("/api/scaleservices/getbatches");
    }

    public RetrieveResult GetBatch(int batchId)
    {
        // An int always has a value, so there is no blank fallback here; batchId 42 yields
        // getbatch?batchId=42.
        var action = $"/api/scaleservices/getbatch?batchId={batchId}";
        return _dataRetriever.Retrieve(action);
    }

    [Obsolete]
    private void SetupRetryEvent()
    {
        // Combining delegates copies the handlers RetryingGetBatches holds right now. Handlers
        // subscribed later are not reached until the next call, and a null event adds nothing.
        _dataRetriever.Retrying += RetryingGetBatches;
    }

    [Obsolete]
    private void RemoveRetryEvent()
    {
        _dataRetriever.Retrying -= RetryingGetBatches;
    }

    /// <summary>
    /// True only for DataNotAvailable with a null, empty or whitespace body; DataNotAvailable that
    /// carries text is treated as data.
    /// </summary>
    private static bool DataAvailableWithNoData(RetrieveResult result)
    {
        return result.WebResult == WebResult.NoDataAvailable && string.IsNullOrWhiteSpace(result.Data);
    }
}
