
/*
 * Wraps a clicked button's bound member in a command, stores it in the page's command list, then
 * executes it.
 */
namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    // COMMAND PATTERN
    private void AddMember_Clicked(object sender, EventArgs e)
    {
        Button _this = (Button)sender;

        // The button's binding context must be a Member, or this cast throws InvalidCastException.
        Member member = (Member)_this.BindingContext;

        Receiver receiver = new Receiver(member, socialService);
        Commands.Add(new AddMemberCommand(receiver ));
        Commands.Last().Execute();
    }
}
