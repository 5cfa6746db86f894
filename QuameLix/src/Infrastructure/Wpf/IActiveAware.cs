/*
 * Internal contract for objects whose active state is switched by Activate and Deactivate.
 */
namespace QuameLix.Infrastructure.Wpf
{
  internal interface IActiveAware
  {
    bool IsActive { get; }

    void Activate();

    void Deactivate();
  }
}
