/*
 * Lets legacy settings load stored values, report pending data, and convert themselves.
 */
namespace BrineRio.AutomaticVersions.DataModels
{
  internal interface IObsoleteIncrementSettings<T> where T : IncrementSettings
  {
    bool RequiresUpgrade { get; }
    void Load();
    T Upgrade();
  }
}
