/*
 * Park entity data that adds no fields or bricks beyond its base.
 */
using Evrivik.RCTM.GeneratedEnums;
using System;

[Serializable]
public class PhotoBoothData : BaseParkEntityData
{
}
