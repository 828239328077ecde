/*
 * Server response that adds a loosely typed dictionary of campaign items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quavinix
{
    public class CampaignResponse : GenericResponse
    {
        public Dictionary<string, System.Object> items;
    }
}
