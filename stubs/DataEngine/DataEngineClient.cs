// Stand-in for the data engine and signature engine servers: an in-memory store that answers each
// call, as the servers do, by publishing an event after the call has returned.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Prism.Events;

namespace DataEngine;

public class DataEngineClient : IDataEngineClient, ISignatureEngineClient
{
    private readonly IEventAggregator _eventAggregator;
    private readonly List<DyeData> _dyes = new List<DyeData>();
    private readonly List<ProteinMethodData> _methods = new List<ProteinMethodData>();
    private readonly Dictionary<Guid, List<(Signature Signature, string Digest)>> _signatures = new Dictionary<Guid, List<(Signature Signature, string Digest)>>();
    private readonly Dictionary<string, string> _systemSettings = new Dictionary<string, string>();

    public DataEngineClient(IEventAggregator eventAggregator)
    {
        _eventAggregator = eventAggregator;
    }

    public void SaveSystemSetting(SystemSettingData data)
    {
        _systemSettings[data.Key] = data.Value;
    }

    public void QueryDyes()
    {
        Post(Publish<IDyeQueryResponseEvent>(DyesReply(false)));
    }

    public void AddOrUpdateDye(DyeData dye)
    {
        if (dye.Id == Guid.Empty)
        {
            dye.Id = Guid.NewGuid();
        }

        Store(_dyes, dye, stored => stored.Id == dye.Id);
        Post(Publish<IAddOrUpdateDyeEvent>(new Reply { IsSucceeded = true, Id = dye.Id }), Publish<IDyeQueryResponseEvent>(DyesReply(false)));
    }

    public void DeleteDye(Guid id)
    {
        _dyes.RemoveAll(dye => dye.Id == id);
        Post(Publish<IDyeQueryResponseEvent>(DyesReply(true)));
    }

    public void QueryProteinMethods()
    {
        Post(Publish<IProteinMethodQueryResponseEvent>(MethodsReply(false)));
    }

    public void AddOrUpdateProteinMethod(ProteinMethodData method)
    {
        if (method.MethodId == Guid.Empty)
        {
            method.MethodId = Guid.NewGuid();
        }

        Store(_methods, method, stored => stored.MethodId == method.MethodId);
        Post(Publish<IAddOrUpdateProteinMethodEvent>(new Reply { IsSucceeded = true, MethodId = method.MethodId }), Publish<IProteinMethodQueryResponseEvent>(MethodsReply(false)));
    }

    public void DeleteProteinMethod(Guid methodId)
    {
        _methods.RemoveAll(method => method.MethodId == methodId);
        Post(Publish<IProteinMethodQueryResponseEvent>(MethodsReply(true)));
    }

    public void SignDyeMethod(Guid id, string signer, string reason)
    {
        Post(Publish<IDyeMethodSignedEvent>(Sign(_dyes.Find(dye => dye.Id == id), id, signer, reason)));
    }

    public void VerifyDyeMethod(Guid id)
    {
        Post(Publish<IDyeMethodVerifiedEvent>(Verify(_dyes.Find(dye => dye.Id == id), id)));
    }

    public void SignProteinMethod(Guid methodId, string signer, string reason)
    {
        Post(Publish<IProteinMethodSignedEvent>(Sign(_methods.Find(method => method.MethodId == methodId), methodId, signer, reason)));
    }

    public void VerifyProteinMethod(Guid methodId)
    {
        Post(Publish<IProteinMethodVerifiedEvent>(Verify(_methods.Find(method => method.MethodId == methodId), methodId)));
    }

    private static void Store<T>(List<T> items, T item, Predicate<T> isSame)
    {
        var index = items.FindIndex(isSame);
        if (index < 0)
        {
            items.Add(item);
        }
        else
        {
            items[index] = item;
        }
    }

    /// <summary>
    /// A digest of the stored values, so that a later change of the method invalidates its
    /// signatures.
    /// </summary>
    private static string Digest(object method)
    {
        var values = string.Join("\n", method.GetType().GetProperties().Select(property => property.GetValue(method)));
        using (var sha256 = SHA256.Create())
        {
            return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(values)));
        }
    }

    private Reply Sign(object method, Guid id, string signer, string reason)
    {
        if (method != null)
        {
            if (!_signatures.TryGetValue(id, out var signatures))
            {
                _signatures[id] = signatures = new List<(Signature Signature, string Digest)>();
            }

            signatures.Add((new Signature { Signer = signer, Reason = reason, SignAt = DateTime.Now }, Digest(method)));
        }

        return new Reply { IsSucceeded = method != null, Reason = reason };
    }

    private Reply Verify(object method, Guid id)
    {
        var electronicSignature = new ElectronicSignature();
        if (method != null && _signatures.TryGetValue(id, out var signatures))
        {
            var digest = Digest(method);
            foreach (var (signature, signedDigest) in signatures)
            {
                signature.IsValid = signedDigest == digest;
                electronicSignature.Signatures.Add(signature);
            }
        }

        return new Reply { IsSucceeded = method != null, ElectronicSignature = electronicSignature };
    }

    private Reply DyesReply(bool isReloadAfterDeleting)
    {
        return new Reply { Dyes = _dyes.ToList(), IsReloadAfterDeleting = isReloadAfterDeleting };
    }

    private Reply MethodsReply(bool isReloadAfterDeleting)
    {
        return new Reply { Methods = _methods.ToList(), IsReloadAfterDeleting = isReloadAfterDeleting };
    }

    private Action Publish<TEvent>(Reply reply)
    {
        return () => _eventAggregator.GetEvent<PubSubEvent<TEvent>>().Publish((TEvent)(object)reply);
    }

    /// <summary>
    /// Publishes in order once the call has returned: on the caller's SynchronizationContext, or
    /// on the thread pool where there is none.
    /// </summary>
    private static void Post(params Action[] publishes)
    {
        WaitCallback publish = state => Array.ForEach(publishes, action => action());
        var context = SynchronizationContext.Current;
        if (context != null)
        {
            context.Post(state => publish(state), null);
        }
        else
        {
            ThreadPool.QueueUserWorkItem(publish);
        }
    }

    /// <summary>
    /// One reply type for every event this stand-in publishes.
    /// </summary>
    private class Reply : IDyeQueryResponseEvent, IAddOrUpdateDyeEvent, IDyeMethodSignedEvent, IDyeMethodVerifiedEvent,
        IProteinMethodQueryResponseEvent, IAddOrUpdateProteinMethodEvent, IProteinMethodSignedEvent, IProteinMethodVerifiedEvent
    {
        public IEnumerable<DyeData> Dyes { get; set; }

        public IEnumerable<ProteinMethodData> Methods { get; set; }

        public bool IsReloadAfterDeleting { get; set; }

        public bool IsSucceeded { get; set; }

        public Guid Id { get; set; }

        public Guid MethodId { get; set; }

        public string Reason { get; set; }

        public ElectronicSignature ElectronicSignature { get; set; }
    }
}
