/*
 * Empty virtual hooks for level build, cleanup and per-frame updates, which subclasses can
 * override.
 */
namespace Rebellion.CoreManager.ExpeditionLevelBehavior;
 
public class ELB_Base
{
    protected virtual void OnBuildDone() { }
    protected virtual void OnLevelCleanUp() { }
    protected virtual void Update() { }
    protected virtual void LateUpdate() { }
}
