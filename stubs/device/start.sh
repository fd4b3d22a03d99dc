#!/bin/bash
# Stand-in for the phone itself: a private device root (DEVICE_ROOT, default <repo>/device) holding only the
# device's folders (\My Documents, \Windows, \Temp, \Program Files\<product>\ with the installed programs, their
# dlls, the native stand-ins and the engine's fsavppc.dat), entered with a mount namespace and chroot as uid 65534
# under Xvfb, MONO_IOMAP=all for the backslash paths. What Mono and X need is bind-mounted below root-owned 711
# folders (/usr, /lib, /lib64, /etc, /var, /sys, /dev, /tmp, /proc): reachable by path, not listable, so a scan of \ covers only
# the device's files. Mono's registry and HOME live in the device (/.host, 711) and are shared by both programs.
#   start.sh JalviBex [args]          build if needed, install, start the main program (foreground)
#   start.sh JalviBexUpdater [args]   the same for the updater
#   start.sh --exec <cmd...>          run a command inside the device root (uid 65534, same environment)
#   start.sh --display                print the X display the device uses (screenshots: xwd -root -display ...)
# Settings of the device (identity, OS version, screen): stubs/device/device.conf. Needs root (mount, chroot).
set -euo pipefail
HERE=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
REPO=$(cd "$HERE/../.." && pwd)
ROOT=${DEVICE_ROOT:-$REPO/device}
HOST=$ROOT/.host
OUT=$REPO/build${LANE:+/lane-$LANE}
USERID=65534
set -a; . "$HERE/device.conf"; set +a

# The install folder the programs compute: 003 FileNameProvider.PluginFolderPath below \Program Files.
PRODUCT=$(sed -n 's/.*registryBaseFolderPath + @"\\\([^"]*\)".*/\1/p' \
	"$REPO/003_JalviBex/src/Mobile/AntiVirus/SubscriptionPlugin/FileNameProvider.cs" | tr '\\' '/')
INSTALL="Program Files/$PRODUCT"
INSTALL_CE="\\$(tr '/' '\\' <<<"$INSTALL")"

[ "$(id -u)" = 0 ] || { echo "start.sh: needs root (mount namespace, chroot)" >&2; exit 1; }

build() {
	make -s -C "$REPO/stubs" >&2
	local proj name ref
	for proj in 001_JalviBex/JalviBex.csproj 002_JalviBexMobileAntiVirusUpdater/JalviBexUpdater.csproj stubs/ixsavex/ixsavex.csproj; do
		[ -f "$REPO/$proj" ] || continue
		name=$(basename "$proj" .csproj)
		ref=$(ls "$OUT/$name/$name.exe" "$OUT/$name/$name.dll" 2>/dev/null | head -1 || true)
		if [ -z "$ref" ] || [ -n "$(find "$REPO"/00[123]_* "$REPO/stubs/Microsoft.WindowsCE.Forms" "$REPO/stubs/ixsavex" -path '*/obj' -prune -o \
				\( -name '*.cs' -o -name '*.resx' -o -name '*.csproj' -o -name '*.config' -o -name '*.txt' \) -newer "$ref" -print 2>/dev/null | head -1)" ]; then
			(cd "$REPO" && dotnet build "$proj" -nologo -v q 2>&1 | grep -E ' error ' | sort -u >&2) || true
		fi
	done
}

# Copies a file or folder when it differs; replaced files get a new inode (running programs keep theirs).
put() {
	local src=$1 dst=$2 f
	if [ -d "$src" ]; then
		mkdir -p "$dst"
		for f in "$src"/*; do [ -e "$f" ] && put "$f" "$dst/$(basename "$f")"; done
	elif ! cmp -s "$src" "$dst"; then
		cp --remove-destination "$src" "$dst"
	fi
}

install_device() {
	local d f
	mkdir -p "$ROOT" "$HOST"
	chown root:root "$ROOT" "$HOST"; chmod 755 "$ROOT"; chmod 711 "$HOST"
	for d in "My Documents" Windows Temp "Program Files" "$INSTALL"; do mkdir -p "$ROOT/$d"; done
	for d in home registry run tmp; do mkdir -p "$HOST/$d"; chown "$USERID:$USERID" "$HOST/$d"; done
	for d in JalviBex JalviBexUpdater; do [ -d "$OUT/$d" ] && put "$OUT/$d" "$ROOT/$INSTALL"; done
	[ -f "$ROOT/$INSTALL/JalviBexUpdater.exe" ] && [ ! -f "$OUT/JalviBexUpdater/JalviBexUpdater.exe.config" ] && \
		[ -f "$REPO/002_JalviBexMobileAntiVirusUpdater/App.config" ] && \
		put "$REPO/002_JalviBexMobileAntiVirusUpdater/App.config" "$ROOT/$INSTALL/JalviBexUpdater.exe.config"
	for f in "$REPO"/build/native/lib*.so; do put "$f" "$ROOT/$INSTALL/$(basename "$f")"; done
	f=$( (ls "$OUT/ixsavex/ixsavex.dll"; find "$REPO/build" -name ixsavex.dll) 2>/dev/null | head -1 || true)
	[ -n "$f" ] && put "$f" "$ROOT/$INSTALL/ixsavex.dll"
	# The engine's database: installed when missing or older than the shipped one (updates replace it later).
	dbv() { awk '$1 == "version" { print $2; exit }' "$1" 2>/dev/null || true; }
	[ "$(dbv "$ROOT/$INSTALL/fsavppc.dat")" -ge "$(dbv "$REPO/build/native/fsavppc.dat")" ] 2>/dev/null || \
		cp --remove-destination "$REPO/build/native/fsavppc.dat" "$ROOT/$INSTALL/fsavppc.dat"
	chown -R "$USERID:$USERID" "$ROOT/My Documents" "$ROOT/Windows" "$ROOT/Temp" "$ROOT/Program Files"
}

# Mount points for the system folders: $ROOT/<dir> is root-owned 711, each entry of the host's folder is bound on
# its own mount point inside it (written to $HOST/mounts for the namespace).
system_folders() {
	local top e n m src list=$HOST/mounts.$$
	: >"$list"; chmod 600 "$list"
	# /lib and /lib64 (symlinks into /usr on the host) become 711 folders too, so no symlink leads a scan into them.
	for top in /usr /etc /var /sys /dev /lib /lib32 /lib64 /libx32; do
		[ -e "$top" ] || continue
		src=$(readlink -f "$top")
		[ -L "$ROOT$top" ] && rm -f "$ROOT$top"
		mkdir -p "$ROOT$top"; chown root:root "$ROOT$top"; chmod 711 "$ROOT$top"
		for e in "$src"/* "$src"/.[!.]*; do
			[ -e "$e" ] || [ -L "$e" ] || continue
			n=$(basename "$e"); m=$ROOT$top/$n
			if [ -L "$e" ]; then [ -e "$m" ] && [ ! -L "$m" ] || ln -sfn "$(readlink "$e")" "$m"
			elif [ -d "$e" ]; then mkdir -p "$m"; printf '%s\t%s\n' "$e" "$m" >>"$list"
			else [ -e "$m" ] || touch "$m"; printf '%s\t%s\n' "$e" "$m" >>"$list"
			fi
		done
	done
	rm -f "$ROOT/bin" "$ROOT/sbin"
	mkdir -p "$ROOT/tmp/.X11-unix" "$ROOT/proc" "$HOST/proc"
	chmod 711 "$ROOT/tmp" "$ROOT/proc"
	printf '%s\t%s\n' /tmp/.X11-unix "$ROOT/tmp/.X11-unix" >>"$list"
	for e in /proc/*; do
		n=$(basename "$e"); [[ $n =~ ^[0-9]+$ ]] || ln -sfn "/.host/proc/$n" "$ROOT/proc/$n"
	done
	mv "$list" "$HOST/mounts"
}

display() {
	local d pid n
	if [ -n "${DISPLAY:-}" ]; then echo "$DISPLAY"; return; fi
	if [ -f "$HOST/display" ]; then
		read -r d pid <"$HOST/display"
		if kill -0 "$pid" 2>/dev/null && [ -S "/tmp/.X11-unix/X${d#:}" ]; then echo "$d"; return; fi
	fi
	for n in $(seq 90 199); do [ -e "/tmp/.X11-unix/X$n" ] || [ -e "/tmp/.X$n-lock" ] || break; done
	setsid Xvfb ":$n" -screen 0 "${DEVICE_SCREEN}x24" -nolisten tcp -ac </dev/null >/dev/null 2>&1 &
	echo ":$n $!" >"$HOST/display"
	for _ in $(seq 50); do [ -S "/tmp/.X11-unix/X$n" ] && break; sleep 0.1; done
	echo ":$n"
}

# The update and licence server (stubs/updateserver) on 127.0.0.1, started once in the background.
update_server() {
	local cfg=$REPO/002_JalviBexMobileAntiVirusUpdater/App.config port
	[ -f "$REPO/stubs/updateserver/updateserver.py" ] && [ -f "$cfg" ] || return 0
	port=$(grep -o 'http://127\.0\.0\.1:[0-9]*' "$cfg" | head -1 | sed 's/.*://')
	[ -n "$port" ] && (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && return 0
	mkdir -p "$REPO/build"
	(cd "$REPO" && setsid python3 stubs/updateserver/updateserver.py --config "$cfg" >>build/updateserver.log 2>&1 </dev/null &)
}

# Inside the new mount namespace: bind the system folders, mount /proc, enter the device as uid 65534.
inside() {
	local src dst xauth=()
	while IFS=$'\t' read -r src dst; do mount --rbind "$src" "$dst" 2>/dev/null || true; done <"$HOST/mounts"
	mount -t proc proc "$HOST/proc"
	if [ -n "${XAUTHORITY:-}" ] && [ -f "$XAUTHORITY" ]; then
		touch "$HOST/Xauthority"; mount --bind "$XAUTHORITY" "$HOST/Xauthority"; xauth=(XAUTHORITY=/.host/Xauthority)
	fi
	exec chroot --userspec="$USERID:$USERID" --groups="$USERID" "$ROOT" /usr/bin/env -i -C "/$INSTALL" \
		PATH=/usr/bin HOME=/.host/home TMPDIR=/.host/tmp USER=nobody LANG=C.UTF-8 DISPLAY="$DISPLAY" "${xauth[@]}" \
		MONO_IOMAP=all MONO_REGISTRY_PATH=/.host/registry COREDLL_RUN=/.host/run DEVICE_INSTALL_DIR="$INSTALL_CE" \
		DEVICE_SERIAL="$DEVICE_SERIAL" DEVICE_SUBSCRIBER="$DEVICE_SUBSCRIBER" DEVICE_MANUFACTURER="$DEVICE_MANUFACTURER" \
		DEVICE_MODEL="$DEVICE_MODEL" DEVICE_REVISION="$DEVICE_REVISION" DEVICE_OS_VERSION="$DEVICE_OS_VERSION" \
		DEVICE_SCREEN="$DEVICE_SCREEN" "$@"
}

case "${1:-}" in
--inside) shift; inside "$@" ;;
--display) mkdir -p "$HOST"; display ;;
--exec)
	shift
	[ -f "$HOST/mounts" ] || { install_device; system_folders; }
	DISPLAY=$(display) exec unshare --mount --propagation private -- "$0" --inside "$@" ;;
JalviBex | JalviBexUpdater)
	prog=$1; shift
	build
	[ -f "$OUT/$prog/$prog.exe" ] || { echo "start.sh: $OUT/$prog/$prog.exe was not built" >&2; exit 1; }
	install_device
	system_folders
	update_server
	DISPLAY=$(display) exec unshare --mount --propagation private -- "$0" --inside mono --debug "/$INSTALL/$prog.exe" "$@" ;;
*) sed -n '8,12p' "$0" >&2; exit 2 ;;
esac
