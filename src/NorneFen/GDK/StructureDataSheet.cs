/*
 * Serializable data sheet type that binds the template sheet to Structure for StructureManager.
 */
using System;
using UnityEngine;
using NorneFen.GDK;

namespace NorneFen.GDK
{
    [Serializable]
    public class StructureDataSheet : TemplateDataSheet<Structure>
    {
    }
}
