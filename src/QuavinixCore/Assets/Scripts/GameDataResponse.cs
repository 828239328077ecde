/*
 * Server response whose data field carries the full player model.
 */
using UnityEngine;

namespace Quavinix
{
    public class GameDataResponse : GenericResponse
    {
        public HugoPlayerModel data;
    }
}
