/// <summary>
/// Runs when the module loads, before its other code, and adds ShopConfig to Realm's default schema
/// types; Preserve guards it against linker trimming.
/// </summary>
internal class RealmModuleInitializer
{
    [global::Realms.Preserve]
    [global::System.Runtime.CompilerServices.ModuleInitializer]
    public static void Initialize()
    {
        Realms.Schema.RealmSchema.AddDefaultTypes(new System.Type[] { typeof(global::ShopManager.ShopConfig) });
    }
}
