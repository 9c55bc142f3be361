namespace LuxMod.Survivors.Lux.Components
{
    // A projectile's prediction copy hands its state over to the server's projectile once that
    // one arrives.
    public interface IProjectilePredictionHandoff
    {
        void HandoffToAuthority(IProjectilePredictionHandoff authoritativeProjectile);
    }
}
