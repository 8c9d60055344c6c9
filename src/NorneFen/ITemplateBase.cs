/*
 * Declares a template as an observable data container tied to a GameObject, a settable Guid and
 * name, and its template manager.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

namespace NorneFen
{
    //============================================================
    [JsonObject(MemberSerialization.OptIn)]
    public interface ITemplateBase : IDataContainer
    {
        GameObject gameObject { get; }
        Guid templateId { get; set; }
        [DataObservable]
        string templateName { get; set; }
        ITemplateManager templateManager { get; }
    }
}
