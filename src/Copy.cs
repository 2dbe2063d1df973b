/*
 * Holds every piece of the setup program's on-screen text in one static table and hands out a
 * single string on request. A caller passes a text key and a language index to Text, which finds
 * the key's array and returns the entry at that index. Within each array, slot 0 is Simplified
 * Chinese, 1 English, 2 Japanese, 3 Korean and 4 Traditional Chinese, so a language number means
 * the same thing for every key. The table is built once, when the class is first used, and the
 * code here only reads it afterwards. There is no fallback text: a key or index the table lacks
 * makes the call throw.
 */
using System.Collections.Generic;

namespace PinTime.Setup
{
    /// <summary>
    /// The class keeps no state except the table, and the table is built in the type initializer.
    /// If building it throws, for example on a repeated key, the first use of the class fails with
    /// a TypeInitializationException that wraps the original error, and every later use fails with
    /// a TypeInitializationException as well.
    /// </summary>
    internal static class Copy
    {
        /// <summary>
        /// Keys use the dictionary's default comparer, so matching is ordinal and case-sensitive:
        /// "close" is found but "Close" is not. The collection initializer calls Add for each
        /// entry, so adding a key that is already present throws ArgumentException while the class
        /// is being initialized. A new key needs its five strings in the same language order as the
        /// rest. A shorter array makes Text throw for the missing slots instead of falling back to
        /// another language. In the values, "\n" is a real newline, so those messages show on two
        /// lines. "\\" is one backslash, so "D:\\PinTime" shows as D:\PinTime. Some keys are
        /// variants of one message. For example, updateProgressReopen repeats updateProgress and
        /// adds a line saying the app reopens. The table holds both, and choosing between them is
        /// up to the caller.
        /// </summary>
        private static readonly Dictionary<string, string[]> Strings = new Dictionary<string, string[]>
        {
            { "windowTitle", new[] { "安装 PinTime", "Install PinTime", "PinTime のインストール", "PinTime 설치", "安裝 PinTime" } },
            { "welcomeTitle", new[] { "留给热爱的时间", "Time for what you love", "好きなことに、時間を。", "사랑하는 일에 쓰는 시간", "留給熱愛的時間" } },
            { "welcomeSubtitle", new[] { "记录专注，安排日常。\n让每一份投入，都留下痕迹。", "Track your focus. Plan your day.\nSee what your time becomes.", "集中を記録し、毎日を計画。\n積み重ねた時間を、目に見える形に。", "집중을 기록하고 하루를 계획하세요.\n쌓아 올린 시간이 눈에 보이는 흔적이 됩니다.", "記錄專注，安排日常。\n讓每一份投入，都留下痕跡。" } },
            { "updateTitle", new[] { "继续你的 PinTime", "Your next chapter", "これからも、PinTime と。", "PinTime과 계속 함께하세요", "繼續你的 PinTime" } },
            { "updateSubtitle", new[] { "更新或重新安装 PinTime。\n你的记录与设置都会保留。", "Update or reinstall PinTime.\nYour records and settings stay with you.", "PinTime を更新・再インストール。\n記録と設定はそのまま引き継がれます。", "PinTime을 업데이트하거나 다시 설치합니다.\n기존 기록과 설정은 그대로 유지됩니다.", "更新或重新安裝 PinTime。\n你的紀錄與設定都會保留。" } },
            { "options", new[] { "安装选项", "Installation options", "インストール設定", "설치 옵션", "安裝選項" } },
            { "existingOptions", new[] { "查看安装选项", "Installation options", "インストール設定", "설치 옵션 보기", "查看安裝選項" } },
            { "directory", new[] { "安装位置", "Install location", "インストール先", "설치 위치", "安裝位置" } },
            { "browse", new[] { "更改", "Browse", "変更", "변경", "變更" } },
            { "desktop", new[] { "创建桌面快捷方式", "Add a desktop shortcut", "デスクトップにショートカットを作成", "바탕 화면에 바로 가기 만들기", "建立桌面捷徑" } },
            { "startMenu", new[] { "添加到开始菜单", "Add to the Start menu", "スタートメニューに追加", "시작 메뉴에 추가", "新增到開始功能表" } },
            { "startup", new[] { "开机时自动启动 PinTime", "Start PinTime when Windows starts", "Windows の起動時に PinTime を起動", "Windows 시작 시 PinTime 자동 실행", "開機時自動啟動 PinTime" } },
            { "install", new[] { "安装 PinTime", "Install PinTime", "インストール", "PinTime 설치", "安裝 PinTime" } },
            { "update", new[] { "更新 / 重新安装", "Update / reinstall", "更新 / 再インストール", "업데이트 / 다시 설치", "更新 / 重新安裝" } },
            { "footer", new[] { "为你的专注，留一片天地。", "A little space for your focus.", "あなたの集中に、ひとつの居場所を。", "당신의 집중을 위한 작은 공간.", "為你的專注，留一片天地。" } },
            { "installing", new[] { "正在安装 PinTime", "Making room for PinTime", "PinTime をインストール中", "PinTime 설치 중", "正在安裝 PinTime" } },
            { "installProgress", new[] { "正在准备应用和所需组件。\n首次安装可能需要一点时间。", "Setting up the app and its components.\nYour first installation may take a moment.", "アプリと必要なコンポーネントを準備しています。\n初回は少し時間がかかる場合があります。", "앱과 필요한 구성 요소를 준비하고 있습니다.\n처음 설치할 때는 잠시 시간이 걸릴 수 있습니다.", "正在準備應用程式與所需元件。\n首次安裝可能需要一點時間。" } },
            { "ready", new[] { "一切就绪", "You're all set", "準備ができました", "모든 준비가 완료되었습니다", "一切就緒" } },
            { "readyDetail", new[] { "从现在开始，\n让时间成为看得见的积累。", "Start turning your time\ninto something you can see.", "今日から、あなたの時間を\n目に見える積み重ねに。", "지금부터 당신의 시간을\n눈에 보이는 기록으로 쌓아 보세요.", "從現在開始，\n讓時間成為看得見的累積。" } },
            { "open", new[] { "打开 PinTime", "Open PinTime", "PinTime を開く", "PinTime 열기", "開啟 PinTime" } },
            { "close", new[] { "关闭", "Close", "閉じる", "닫기", "關閉" } },
            { "minimize", new[] { "最小化", "Minimize", "最小化", "최소화", "最小化" } },
            { "language", new[] { "语言", "Language", "言語", "언어", "語言" } },
            { "failed", new[] { "还差一步", "Let's try that again", "もう一度お試しください", "다시 시도해 주세요", "還差一步" } },
            { "retry", new[] { "返回重试", "Back to setup", "戻る", "돌아가기", "返回重試" } },
            { "invalidDirectory", new[] { "请选择一个有效的安装文件夹，例如 D:\\PinTime。", "Choose a valid installation folder, such as D:\\PinTime.", "D:\\PinTime など、有効なインストール先を選択してください。", "D:\\PinTime처럼 올바른 설치 폴더를 선택해 주세요.", "請選擇有效的安裝資料夾，例如 D:\\PinTime。" } },
            { "closeApp", new[] { "PinTime 正在运行。请先从系统托盘退出 PinTime，再重试。", "PinTime is running. Quit it from the system tray, then try again.", "PinTime が起動中です。通知領域から終了して、もう一度お試しください。", "PinTime이 실행 중입니다. 시스템 트레이에서 PinTime을 종료한 뒤 다시 시도해 주세요.", "PinTime 正在執行中。請先從系統匣結束 PinTime，再重試。" } },
            { "protectedDirectory", new[] { "这个文件夹由另一个 PinTime 程序使用，请换一个安装位置。", "This folder is used by another PinTime app. Choose a different location.", "このフォルダーは別の PinTime アプリが使用しています。別のインストール先を選択してください。", "이 폴더는 다른 PinTime 앱에서 사용 중입니다. 다른 설치 위치를 선택해 주세요.", "這個資料夾正由另一個 PinTime 程式使用，請改選其他安裝位置。" } },
            { "sharedDirectory", new[] { "这个文件夹里已有其他软件或文件，为避免互相冲突，请换一个空文件夹，或在路径末尾加上 \\PinTime App。", "This folder already contains other files. To avoid conflicts, choose an empty folder or add \\PinTime App to the path.", "このフォルダーにはすでに他のファイルがあります。競合を避けるため、空のフォルダーを選ぶか末尾に \\PinTime App を追加してください。", "이 폴더에 이미 다른 파일이 있습니다. 충돌을 방지하려면 빈 폴더를 선택하거나 경로 끝에 \\PinTime App을 추가해 주세요.", "這個資料夾裡已有其他軟體或檔案，為避免互相衝突，請改選空資料夾，或在路徑尾端加上 \\PinTime App。" } },
            { "downgrade", new[] { "这台电脑已经安装了更新版本。请使用最新的安装包。", "A newer version is already installed. Please use the latest installer.", "新しいバージョンがインストールされています。最新のインストーラーをご利用ください。", "이 PC에는 이미 더 최신 버전이 설치되어 있습니다. 최신 설치 파일을 사용해 주세요.", "這台電腦已安裝較新版本，請使用最新的安裝程式。" } },
            { "installError", new[] { "未能完成操作。请确认网络连接正常、安装位置可写，再重试。", "Setup could not finish. Check your connection and that the folder is writable, then try again.", "処理を完了できませんでした。接続とフォルダーへの書き込み権限を確認して、もう一度お試しください。", "작업을 완료하지 못했습니다. 네트워크 연결과 폴더 쓰기 권한을 확인한 뒤 다시 시도해 주세요.", "無法完成操作。請確認網路連線正常且安裝位置可寫入，再重試。" } },
            { "installFailed", new[] { "未能完成安装。请换一个安装位置，或暂时退出安全软件后重试。", "Setup could not finish. Choose another folder, or briefly quit your security software, then try again.", "インストールを完了できませんでした。別のインストール先を選ぶか、セキュリティソフトを一時的に終了してから、もう一度お試しください。", "설치를 완료하지 못했습니다. 다른 폴더를 선택하거나 보안 프로그램을 잠시 종료한 뒤 다시 시도해 주세요.", "無法完成安裝。請更換安裝位置，或暫時關閉防毒軟體後重試。" } },
            { "webview2Error", new[] { "未能安装 PinTime 运行所需的 WebView2 组件。请检查网络后重试。", "Could not install WebView2, which PinTime needs to run. Check your connection, then try again.", "PinTime の実行に必要な WebView2 をインストールできませんでした。接続を確認して、もう一度お試しください。", "PinTime 실행에 필요한 WebView2를 설치하지 못했습니다. 네트워크 연결을 확인한 뒤 다시 시도해 주세요.", "無法安裝 PinTime 執行所需的 WebView2 元件。請檢查網路後重試。" } },
            { "openFailed", new[] { "安装已完成。暂时无法启动应用，你可以稍后从安装位置打开 PinTime。", "Installation is complete. You can open PinTime from its installation folder later.", "インストールは完了しています。後でインストール先から PinTime を開いてください。", "설치는 완료되었습니다. 잠시 후 설치 폴더에서 PinTime을 직접 실행해 주세요.", "安裝已完成。暫時無法自動啟動，你可以稍後從安裝位置開啟 PinTime。" } },
            { "waitClose", new[] { "正在完成操作，请稍候。\n你可以先将此窗口最小化。", "Please wait for setup to finish.\nYou can minimize this window.", "処理が完了するまでお待ちください。\nこのウィンドウは最小化できます。", "설치가 완료될 때까지 잠시 기다려 주세요.\n이 창은 최소화해 둘 수 있습니다.", "正在完成操作，請稍候。\n你可以先將此視窗最小化。" } },
            { "uninstallTitle", new[] { "卸载 PinTime", "Uninstall PinTime", "PinTime のアンインストール", "PinTime 제거", "解除安裝 PinTime" } },
            { "keepData", new[] { "暂别一下，也没关系。\n默认保留本机记录与设置，方便下次回来。", "It's okay to take a break.\nYour local records and settings are kept by default.", "また、いつでも。\n通常はこの端末の記録と設定を残します。", "잠시 쉬어가도 괜찮아요.\n기본적으로 이 PC의 기록과 설정은 그대로 보관됩니다.", "暫別一下也沒關係。\n預設會保留本機紀錄與設定，方便下次再回來。" } },
            { "purge", new[] { "同时删除本机记录与设置", "Also delete local records and settings", "この端末の記録と設定も削除する", "이 PC의 기록과 설정도 함께 삭제", "同時刪除本機紀錄與設定" } },
            { "purgeWarning", new[] { "本机记录与设置将被永久删除，无法撤销。\n请确认需要的数据已导出或备份。", "Local records and settings will be permanently deleted.\nExport or back up anything you want to keep.", "この端末の記録と設定は完全に削除され、元に戻せません。\n必要なデータを先に保存してください。", "이 PC의 기록과 설정이 영구적으로 삭제되며 되돌릴 수 없습니다.\n보관할 데이터는 먼저 내보내거나 백업해 주세요.", "本機紀錄與設定將被永久刪除，無法復原。\n請先確認重要資料已匯出或備份。" } },
            { "confirmUninstall", new[] { "确认删除并卸载", "Delete data and uninstall", "データを削除してアンインストール", "데이터 삭제 후 제거", "確認刪除並解除安裝" } },
            { "uninstall", new[] { "卸载", "Uninstall", "アンインストール", "제거", "解除安裝" } },
            { "keepDataFooter", new[] { "卸载不会删除你的账号或云端数据。", "Uninstalling does not delete your account or cloud data.", "アカウントとクラウドのデータは削除されません。", "제거해도 계정과 클라우드 데이터는 삭제되지 않습니다.", "解除安裝不會刪除你的帳號或雲端資料。" } },
            { "uninstalling", new[] { "正在卸载", "Uninstalling PinTime", "アンインストール中", "PinTime 제거 중", "正在解除安裝" } },
            { "uninstallProgress", new[] { "正在移除应用，请稍候。", "Removing the app. This will only take a moment.", "アプリを削除しています。少々お待ちください。", "앱을 제거하고 있습니다. 잠시만 기다려 주세요.", "正在移除應用程式，請稍候。" } },
            { "removed", new[] { "已卸载 PinTime", "PinTime is uninstalled", "アンインストールしました", "PinTime이 제거되었습니다", "已解除安裝 PinTime" } },
            { "removedKeep", new[] { "本机记录与设置已保留。\n期待与你再次相见。", "Your local records and settings have been kept.\nSee you next time.", "この端末の記録と設定は残しています。\nまたお会いしましょう。", "이 PC의 기록과 설정은 안전하게 보관되었습니다.\n다음에 다시 만나요.", "本機紀錄與設定已保留。\n期待與你再次相見。" } },
            { "removedAll", new[] { "应用及本机记录与设置已移除。\n期待与你再次相见。", "The app, local records and settings have been removed.\nSee you next time.", "アプリとこの端末の記録・設定を削除しました。\nまたお会いしましょう。", "앱과 이 PC의 기록 및 설정이 모두 제거되었습니다.\n다음에 다시 만나요.", "應用程式與本機紀錄及設定皆已移除。\n期待與你再次相見。" } },
            { "updateWindowTitle", new[] { "更新 PinTime", "Update PinTime", "PinTime の更新", "PinTime 업데이트", "更新 PinTime" } },
            { "updating", new[] { "正在更新 PinTime", "Updating PinTime", "PinTime を更新中", "PinTime 업데이트 중", "正在更新 PinTime" } },
            { "updateProgress", new[] { "你的记录与设置都会保留。", "Your records and settings stay with you.", "記録と設定はそのまま引き継がれます。", "기록과 설정은 그대로 유지됩니다.", "你的紀錄與設定都會保留。" } },
            { "updateProgressReopen", new[] { "你的记录与设置都会保留。\n完成后 PinTime 会自动打开。", "Your records and settings stay with you.\nPinTime reopens when it's done.", "記録と設定はそのまま引き継がれます。\n完了すると PinTime が自動で開きます。", "기록과 설정은 그대로 유지됩니다.\n완료되면 PinTime이 자동으로 다시 열립니다.", "你的紀錄與設定都會保留。\n完成後 PinTime 會自動開啟。" } },
            { "updated", new[] { "PinTime 已更新", "PinTime is updated", "PinTime を更新しました", "PinTime 업데이트 완료", "PinTime 已更新" } },
            { "updatedReopen", new[] { "正在打开 PinTime。", "Opening PinTime.", "PinTime を開いています。", "PinTime을 여는 중입니다.", "正在開啟 PinTime。" } },
            { "updatedDetail", new[] { "你的记录与设置都已保留。", "Your records and settings have been kept.", "記録と設定はそのまま残っています。", "기록과 설정이 그대로 유지되었습니다.", "你的紀錄與設定都已保留。" } },
            { "updateFailed", new[] { "更新未完成", "The update didn't finish", "更新を完了できませんでした", "업데이트를 완료하지 못했습니다", "更新未完成" } },
            { "updateError", new[] { "未能完成更新。请稍后在 PinTime 中重试，或从官网下载最新安装包。", "The update could not finish. Try again later in PinTime, or download the latest installer from the official website.", "更新を完了できませんでした。後で PinTime からもう一度お試しいただくか、公式サイトから最新のインストーラーをダウンロードしてください。", "업데이트를 완료하지 못했습니다. 나중에 PinTime에서 다시 시도하거나 공식 웹사이트에서 최신 설치 파일을 다운로드해 주세요.", "無法完成更新。請稍後在 PinTime 中重試，或前往官網下載最新安裝程式。" } },
            { "reopened", new[] { "PinTime 已重新打开。", "PinTime has been reopened.", "PinTime をもう一度開きました。", "PinTime이 다시 열렸습니다.", "PinTime 已重新開啟。" } },
            { "stageWebView2Download", new[] { "正在下载 PinTime 运行所需的 WebView2 组件。\n网络较慢时可能需要几分钟。", "Downloading WebView2, which PinTime needs to run.\nThis can take a few minutes on a slow connection.", "PinTime の実行に必要な WebView2 をダウンロードしています。\n回線によっては数分かかる場合があります。", "PinTime 실행에 필요한 WebView2 구성 요소를 다운로드하고 있습니다.\n네트워크 속도에 따라 몇 분 정도 걸릴 수 있습니다.", "正在下載 PinTime 執行所需的 WebView2 元件。\n網路較慢時可能需要幾分鐘。" } },
            { "stageWebView2Install", new[] { "正在安装 WebView2 组件。", "Installing WebView2.", "WebView2 をインストールしています。", "WebView2 구성 요소를 설치하고 있습니다.", "正在安裝 WebView2 元件。" } },
            { "stageFiles", new[] { "正在写入应用文件。", "Copying app files.", "アプリのファイルをコピーしています。", "앱 파일을 복사하고 있습니다.", "正在寫入應用程式檔案。" } },
            { "stageFinish", new[] { "正在完成设置。", "Finishing up.", "設定を仕上げています。", "설정을 마무리하고 있습니다.", "正在完成設定。" } },
            { "webview2Download", new[] { "未能下载 PinTime 运行所需的 WebView2 组件。请检查网络连接后重试。", "Could not download WebView2, which PinTime needs to run. Check your connection, then try again.", "PinTime の実行に必要な WebView2 をダウンロードできませんでした。接続を確認して、もう一度お試しください。", "PinTime 실행에 필요한 WebView2를 다운로드하지 못했습니다. 네트워크 연결을 확인한 뒤 다시 시도해 주세요.", "無法下載 PinTime 執行所需的 WebView2 元件。請檢查網路連線後重試。" } },
            { "webview2Install", new[] { "WebView2 组件未能安装。请重启电脑后重试。", "WebView2 could not be installed. Restart your PC, then try again.", "WebView2 をインストールできませんでした。PC を再起動してから、もう一度お試しください。", "WebView2를 설치하지 못했습니다. PC를 다시 시작한 뒤 다시 시도해 주세요.", "無法安裝 WebView2 元件。請重新啟動電腦後重試。" } },
            { "filesFailed", new[] { "无法写入安装文件夹中的文件。请重启电脑，或暂时退出安全软件后重试。", "Could not write the app files. Restart your PC, or briefly quit your security software, then try again.", "アプリのファイルを書き込めませんでした。PC を再起動するか、セキュリティソフトを一時的に終了してから、もう一度お試しください。", "설치 폴더에 앱 파일을 쓸 수 없습니다. PC를 다시 시작하거나 보안 프로그램을 잠시 종료한 뒤 다시 시도해 주세요.", "無法寫入安裝資料夾中的檔案。請重新啟動電腦，或暫時關閉防毒軟體後重試。" } },
            { "binaryMissing", new[] { "安装后找不到 PinTime 的主程序，可能已被安全软件拦截。请将 PinTime 加入信任后重试。", "PinTime's main program is missing after setup. Your security software may have blocked it. Allow PinTime there, then try again.", "インストール後に PinTime の本体が見つかりません。セキュリティソフトにブロックされた可能性があります。PinTime を許可してから、もう一度お試しください。", "설치 후 PinTime 실행 파일을 찾을 수 없습니다. 보안 프로그램이 차단했을 수 있으니 PinTime을 허용한 뒤 다시 시도해 주세요.", "安裝後找不到 PinTime 主程式，可能已被防毒軟體攔截。請將 PinTime 加入信任後重試。" } },
            { "filesBusy", new[] { "PinTime 的程序文件正被占用，暂时无法卸载。请重启电脑后重试。", "PinTime's files are in use, so it can't be uninstalled right now. Restart your PC, then try again.", "PinTime のファイルが使用中のため、アンインストールできません。PC を再起動してから、もう一度お試しください。", "PinTime 파일이 사용 중이어서 지금 제거할 수 없습니다. PC를 다시 시작한 뒤 다시 시도해 주세요.", "PinTime 程式檔案正被使用中，暫時無法解除安裝。請重新啟動電腦後重試。" } },
            { "noWriteAccess", new[] { "没有写入这个文件夹的权限。请换一个安装位置。", "You don't have permission to write to this folder. Choose a different location.", "このフォルダーに書き込む権限がありません。別のインストール先を選択してください。", "이 폴더에 쓸 권한이 없습니다. 다른 설치 위치를 선택해 주세요.", "沒有寫入這個資料夾的權限，請改選其他安裝位置。" } },
            { "diskFull", new[] { "磁盘空间不足。请清理磁盘或换一个安装位置后重试。", "There isn't enough disk space. Free up space or choose a different location, then try again.", "ディスクの空き容量が不足しています。空き容量を増やすか、別のインストール先を選択してください。", "디스크 공간이 부족합니다. 공간을 확보하거나 다른 설치 위치를 선택한 뒤 다시 시도해 주세요.", "磁碟空間不足。請清理空間或更換安裝位置後重試。" } },
            { "copyDetails", new[] { "复制详情", "Copy details", "詳細をコピー", "세부 정보 복사", "複製詳情" } },
            { "copied", new[] { "已复制", "Copied", "コピーしました", "복사됨", "已複製" } }
        };

        /// <summary>
        /// Returns the stored string for a key in the given language, with no formatting or
        /// substitution. Preconditions: key is non-null and present in the table, and language is
        /// from 0 to 4 for the five-entry arrays. Worked example: Text("retry", 1) returns "Back to
        /// setup", and Text("retry", 0) returns the Simplified Chinese "返回重试". Text("Retry", 1)
        /// throws KeyNotFoundException because of the capital letter. A null key throws
        /// ArgumentNullException. Text("retry", 5) or Text("retry", -1) throws
        /// IndexOutOfRangeException. Strings are immutable, so callers can hold on to the returned
        /// value without copying it.
        /// </summary>
        internal static string Text(string key, int language)
        {
            // The key is looked up first and the array is indexed second. When both arguments are
            // bad, such as Text("nope", 9), the error is KeyNotFoundException rather than an index
            // error. The plain indexer is used instead of TryGetValue, so a missing key never
            // turns into an empty or default message. A caller that wants a fallback must check
            // the key and index before calling or catch the exception.
            return Strings[key][language];
        }
    }
}
