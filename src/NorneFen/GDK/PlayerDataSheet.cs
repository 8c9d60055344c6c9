/*
 * Serializable template data sheet typed for Player templates.
 */
using System;
using UnityEngine;

namespace NorneFen.GDK
{
    [Serializable]
    public class PlayerDataSheet : TemplateDataSheet<Player>
    {
    }
}
