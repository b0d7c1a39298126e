// Mono's Windows Forms keeps one GUI thread: every test runs on the same STA thread.
[assembly: NUnit.Framework.Apartment(System.Threading.ApartmentState.STA)]
