// Report/Export/Main.cs opens this namespace but calls nothing from it; declaring it lets the
// using compile (within this assembly).
namespace Primavera.Extensions
{
}
