/*
 * Serializable app config model that adds nothing to AppConfigModel.
 */
using System;
namespace Quavinix.Miderel
{
    [System.Serializable]
    public class MiderelAppConfigModel : AppConfigModel
    {
    }

}//end namespace
