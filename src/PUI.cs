// The namespace imported by DLG_IdleIncome.cs and DialogBoxManager.cs; they use nothing from it.
namespace PUI
{
}
