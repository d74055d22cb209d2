' Stand-in for the Windows Installer object library (a COM server of Windows, not served by any
' registry): the interfaces and members GalnoRix calls, declared as COM imports. On Windows the
' real Installer object answers through them; elsewhere creating it fails, as on a machine
' without Windows Installer.
Imports System.Runtime.InteropServices

Namespace WindowsInstaller

    Public Enum MsiInstallType
        msiInstallTypeDefault = 0
        msiInstallTypeNetworkImage = 1
        msiInstallTypeSingleInstance = 2
    End Enum

    <ComImport, Guid("000C1090-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface Installer
        ReadOnly Property Version As String
        Function OpenDatabase(DatabasePath As String, OpenMode As Object) As Database
        ReadOnly Property Products As StringList
        ReadOnly Property ProductInfo(Product As String, Attribute As String) As String
        Sub EnableLog(LogMode As String, LogFile As String)
        Sub ApplyPatch(PatchPackage As String, InstallPackage As String, InstallType As MsiInstallType, CommandLine As String)
        Sub InstallProduct(PackagePath As String, Optional PropertyValues As String = "")
    End Interface

    <ComImport, Guid("000C1095-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface StringList
        Default ReadOnly Property Item(Index As Integer) As String
        ReadOnly Property Count As Integer
    End Interface

    <ComImport, Guid("000C109D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface Database
        Function OpenView(Sql As String) As View
    End Interface

    <ComImport, Guid("000C109C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface View
        Sub Execute(Optional Params As Record = Nothing)
        Function Fetch() As Record
        Sub Close()
    End Interface

    <ComImport, Guid("000C1093-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface Record
        Property StringData(Field As Integer) As String
    End Interface

End Namespace
