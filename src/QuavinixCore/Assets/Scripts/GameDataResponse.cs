using UnityEngine;

namespace Quavinix
{
    public class GameDataResponse : GenericResponse
    {
        public MiderelPlayerModel data;
    }
}
